namespace ObroVik.AddIns.xlWorkbookManager {

  internal partial class AddinManager {

    private void module_AddinInitialize(System.Object sender, System.EventArgs e)
    {
        // A workbook opened in Protected View can't be managed: the ribbon button is disabled
        // while such a window is active.
        events.ProtectedViewWindowActivate += events_ProtectedViewWindowActivate;
        events.ProtectedViewWindowDeactivate += events_ProtectedViewWindowDeactivate;
        events.ProtectedViewWindowBeforeClose += events_ProtectedViewWindowBeforeClose;
    }
  }
}
