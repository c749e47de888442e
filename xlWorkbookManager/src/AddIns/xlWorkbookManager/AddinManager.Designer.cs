using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace ObroVik.AddIns.xlWorkbookManager {

  internal partial class AddinManager : ObroVik.AddIns.Common.IModule {
    
    public obdelixRegistry Reg
    {
      get
      {
            if (_reg == null)
            {
                _reg = new obdelixRegistry(Module.RegistryKey);
            }
            return _reg;
      }
    }

    private Microsoft.Office.Interop.Excel._Application xlApp = null;
    internal Microsoft.Office.Interop.Excel._Workbook xlWorkbook;
    
    private ObroVik.MSO.OBDELIXAddinModule module;

    internal ObroVik.MSO.OBDELIXExcelAppEvents events;

    // private field for reg key
    obdelixRegistry _reg = null;

    internal event System.Action<object> WorkbookRefresh;
    internal event System.Action<object> WorkbookClose;
    
    internal static AddinManager Getinstance()
    {
        return instance;
    }

    internal ObroVik.MSO.OBDELIXAddinModule Module {
        get {
            return this.module;
        }
    }

    ObroVik.MSO.OBDELIXRibbonButton ribbonButton1;
    ObroVik.MSO.OBDELIXRibbonGroup ribbonGroup;
    ObroVik.MSO.OBDELIXCommandBarButton commandBarButton1;
    ObroVik.MSO.OBDELIXCommandBarButton commandBarPopupButton1;
    bool ribbonCreated = false;
    internal bool enableTaskPane = false;
    internal  bool taskPaneShown = false;
    internal WBManagerForm singleForm = null;
    private ObroVik.XL.OBDELIXExcelTaskPanesCollectionItem TaskPaneItem
	    {
        get
        {
            return ObroVik.AddIns.Common.XlTaskPanesManager.GetItem(typeof(WBManagerTaskPane),
               delegate(ObroVik.XL.OBDELIXExcelTaskPanesCollectionItem item)
               {
                   item.AllowedDropPositions = (ObroVik.XL.OBDELIXExcelAllowedDropPositions)12;
                   item.IsDragDropAllowed = true;
                   item.IsHiddenStateAllowed = false;
                   item.Position = ObroVik.XL.OBDELIXExcelTaskPanePosition.Right;
                   item.RegionBorder = ObroVik.XL.OBDELIXRegionBorderStyle.None;
                   item.RestoreFromMinimizedState = true;
                   item.CloseButton = true;
                   item.SplitterSize = 6;
               });
        }
    }

    internal System.Windows.Forms.ImageList ImageCmdBar16
	    {
        get
        {
            if (this.imageCmdBar16 == null)
            {
                imageCmdBar16 = new System.Windows.Forms.ImageList(this.module.GetContainer());
                imageCmdBar16.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
                imageCmdBar16.ImageSize = new System.Drawing.Size(16, 16);
                imageCmdBar16.TransparentColor = System.Drawing.Color.Transparent;
                imageCmdBar16.Images.Add(AddinImages.workbook_manager_all_16_64);
            }
            return this.imageCmdBar16;
        }
    }
    private bool fEditMode = false;
    private bool isOfficce2013 = false;
    WinAPI_WM.CallWndProcHook messageHook;
    public bool closeExcelEvent = false;
    
    internal AddinManager(ObroVik.AddIns.Common.IMainModule mainModule)
    {
      instance = this;
      this.events = mainModule.GetEvents();
      this.module = mainModule.Instance;

      this.module.AddinInitialize += new ObroVik.MSO.OBDELIXEvents_EventHandler(this.module_AddinInitialize);
      this.module.AddinStartupComplete += new ObroVik.MSO.OBDELIXEvents_EventHandler(this.module_AddinStartupComplete);
      this.module.AddinBeginShutdown += new ObroVik.MSO.OBDELIXEvents_EventHandler(this.module_AddinBeginShutdown);
      this.module.AddinFinalize += new ObroVik.MSO.OBDELIXEvents_EventHandler(this.module_AddinFinalize);
    }

    void events_ProtectedViewWindowActivate(object sender, object protectedViewWindow)
    {
       if (closeExcelEvent)
          return;
       this.ribbonButton1.Enabled = false;
    }

    void events_ProtectedViewWindowDeactivate(object sender, object protectedViewWindow)
    {
        if (closeExcelEvent)
            return;
        this.ribbonButton1.Enabled = true;
    }

    private void events_ProtectedViewWindowBeforeClose(object sender, ObroVik.MSO.OBDELIXExcelProtectedViewWindowBeforeCloseEventArgs e)
    {
        if (closeExcelEvent)
            return;
        this.ribbonButton1.Enabled = true;
    }

    IntPtr OnHookMessage(System.Windows.Forms.Message msg)
    {
        Excel.Application appExcel = module.HostApplication as Excel.Application;
        if (appExcel == null) return IntPtr.Zero;
        if (msg.Msg == 0x0002) // WM_DESTROY
            if (WinAPI_WM.GetWindowClassName(msg.HWnd) == "EXCEL7")
            {
                if (WorkbookClose != null)
                    WorkbookClose(this);
            }
            else if (WinAPI_WM.GetWindowClassName(msg.HWnd) == "EXCEL=")
            {
                if (WorkbookRefresh != null)
                    WorkbookRefresh(this);
            }
        if (isOfficce2013)
        {
            if (msg.Msg == 0x0007 && !fEditMode)
            {
                if ((WinAPI_WM.GetWindowClassName(msg.WParam) == "EXCEL7"
                    && WinAPI_WM.GetWindowClassName(msg.HWnd) == "EXCEL6") ||
                   WinAPI_WM.GetWindowClassName(msg.HWnd) == "EXCEL<")
                {
                    DoBeforeCellEdit();
                    fEditMode = true;
                }
            }
            if (msg.Msg == 0x0008 && fEditMode)
                if (WinAPI_WM.GetWindowClassName(msg.WParam) == "EXCEL7")
                {
                    if (WinAPI_WM.GetWindowClassName(msg.HWnd) == "EXCEL6" ||
                        WinAPI_WM.GetWindowClassName(msg.HWnd) == "EXCEL<" ||
                        WinAPI_WM.GetWindowClassName(msg.HWnd) == "XLMAIN")
                    {
                        DoAfterCellEdit();
                        fEditMode = false;
                    }
                }
        }
        return IntPtr.Zero;
    }

    private void DoBeforeCellEdit()
    {
        if (singleForm != null && singleForm.Visible)
        {
            singleForm.WBManagerAppForm.trLeft.HideEditor();
            singleForm.WBManagerAppForm.barBtNew.Enabled = false;
            singleForm.WBManagerAppForm.barBtOpen.Enabled = false;
            singleForm.WBManagerAppForm.barBtRename.Enabled = false;
            singleForm.WBManagerAppForm.barBtDelete.Enabled = false;
            singleForm.WBManagerAppForm.barBtSortAZ.Enabled = false;
            singleForm.WBManagerAppForm.barBtSortZA.Enabled = false;
            singleForm.WBManagerAppForm.barBtnSearch.Enabled = false;
            WinAPI_WM.EnableWindow(singleForm.WBManagerAppForm.trLeft.Handle, false);
        }
    }

    private void DoAfterCellEdit()
    {
        if (singleForm != null && singleForm.Visible)
        {
            singleForm.WBManagerAppForm.barBtNew.Enabled = true;
            singleForm.WBManagerAppForm.barBtOpen.Enabled = true;
            singleForm.WBManagerAppForm.barBtRename.Enabled = true;
            singleForm.WBManagerAppForm.barBtDelete.Enabled = true;
            singleForm.WBManagerAppForm.barBtSortAZ.Enabled = true;
            singleForm.WBManagerAppForm.barBtSortZA.Enabled = true;
            singleForm.WBManagerAppForm.barBtnSearch.Enabled = true;
            WinAPI_WM.EnableWindow(singleForm.WBManagerAppForm.trLeft.Handle, true);
        }
    }
    private void module_AddinStartupComplete(System.Object sender, System.EventArgs e)
    {
        Excel._Application app = module.HostApplication as Excel._Application;
        var managerTaskPanes = ObroVik.AddIns.Common.XlTaskPanesManager.GetInstance().FormsManager;
        bool userControl = app != null ? app.UserControl : false;
        if (userControl)
       {
           if (ObroVik.AddIns.Common.XL.obdelixExcelUtils.Application.appVersion ==
                 ObroVik.AddIns.Common.XL.ExcelVersion.UNKNOWN)
           {
               System.Reflection.Assembly thisAssembly = System.Reflection.
               Assembly.GetExecutingAssembly();
               String asmVer = thisAssembly.GetName().Version.ToString();
               ObroVik.AddIns.Common.Messages.ShowWarning(String.Format(ObroVik.AddIns.Templates.Localization.messages.NotSupportVersionFormat,
                   ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductName, asmVer), 
                   ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort);
               return;

           }
           if (ObroVik.AddIns.Common.XL.obdelixExcelUtils.Application.appVersion >
               ObroVik.AddIns.Common.XL.ExcelVersion.excel2010)
               isOfficce2013 = true;
           messageHook = new WinAPI_WM.CallWndProcHook();
           messageHook.OnMessage += new WinAPI_WM.MessageHandler(OnHookMessage);
        }
    }

    private void module_AddinBeginShutdown(System.Object sender, System.EventArgs e) {

        if (messageHook != null)
        {
            messageHook.OnMessage -= new WinAPI_WM.MessageHandler(OnHookMessage);
            messageHook.Dispose();
            messageHook = null;
        }
    }
    private void module_AddinFinalize(System.Object sender, System.EventArgs e) {
        ObdelixHelper.FormsManager.GetInstance().Dispose();
        ObroVik.AddIns.Common.XlTaskPanesManager.Dispose();
    }
    
    #region UI controllers handlers
		
    private void commandBarButton_Click(object sender) {
        DoClick();
    }
    
    #endregion
		
    #region UI initializers
        
    private void ribbonButton_OnClick(object sender, ObroVik.MSO.IRibbonControl control, bool pressed)
    {
        ObdelixHelper.FormsManager.Initialize(ObdelixHelper.OfficeHostVersion.Excel, ObdelixHelper.OfficeTheme.Ribbon);
        DoClick();
    }

    #endregion

    private void DoClick()
    {
        ObroVik.AddIns.Common.Messages.MessageIcon = AddinImages.workbook_manager_all_16_64;
        ObroVik.AddIns.Common.Messages.ProductIcon = AddinImages.workbook_manager_all_16_64;
        if (!ObroVik.AddIns.Common.XL.LaunchConditions.IsUserControlWhenRibbonClick(ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort))
            return;
        if (xlApp == null)
            xlApp = module.HostApplication as Excel._Application;
      if (ObroVik.AddIns.Common.XL.obdelixExcelUtils.Application.appVersion ==
            ObroVik.AddIns.Common.XL.ExcelVersion.UNKNOWN)
      {
          System.Reflection.Assembly thisAssembly = System.Reflection.
            Assembly.GetExecutingAssembly();
          String asmVer = thisAssembly.GetName().Version.ToString();
          ObroVik.AddIns.Common.Messages.ShowWarning(String.Format(ObroVik.AddIns.Templates.Localization.messages.NotSupportVersionFormat,
                      ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductName, asmVer), 
                      ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort);
          return;

      }
		if (ObroVik.AddIns.Common.XL.LaunchConditions.Check(ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort, 
           ObroVik.AddIns.Common.XL.LaunchConditions.lcKind.ExcelVersionExpected,
           ObroVik.AddIns.Common.XL.LaunchConditions.lcKind.ActiveWorkbookRequired) ==
  			ObroVik.AddIns.Common.XL.LaunchConditions.CheckResult.Fail) 
				return;
      StartForm();
    }

    private void StartForm()
    {
        bool Activate = true;
        bool result = this.ActivateTaskPane(Activate);
        if (ObroVik.AddIns.Common.XL.obdelixExcelUtils.Application.appVersion >
            ObroVik.AddIns.Common.XL.ExcelVersion.excel2010)
        {
            if (result)
                ShowSingleForm();
            else
                if (singleForm != null && singleForm.Visible)
                {
                    singleForm.Close();
                    singleForm.Dispose();
                    singleForm = null;
                }
        }
        else
        {
            this.enableTaskPane = true;
            ObroVik.AddIns.Common.XlTaskPanesManager.ShowTaskPane(this.TaskPaneItem,result);
        }
    }

    private void ShowSingleForm()
    {
        if (singleForm == null)
        {
            singleForm = new WBManagerForm();
            singleForm.Show();
        }
        else
        if (singleForm.Visible)
        {
            return;
        }
        else
        {
            singleForm = new WBManagerForm();
            singleForm.Show();
        }
    }

    private bool ActivateTaskPane(bool Activate)
    {
        if (Activate)
        {
            ObroVik.AddIns.Common.ObdelixThreadInfoCheck checkThr = new ObroVik.AddIns.Common.ObdelixThreadInfoCheck(false);
            return checkThr.Execute(Consts.GetThreadInfoProperties());
        }
        return false;
    }
		
    internal bool CheckWorksheetIsProtected(Excel.Range range)
    {
        Excel.Worksheet ws = range.Worksheet;
        if (ws == null)
            return false;

        try
        {
            return CheckWorksheetIsProtected(ws);
        }
        finally
        {
            ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(ws);
        }
    }

    internal bool CheckWorksheetIsProtected(Excel.Worksheet ws)
    {
        bool result = ws.ProtectContents;
        if (result)
            ObroVik.AddIns.Common.Messages.ShowWarning(ObroVik.AddIns.Common.XL.obdelixExcelUtils.Application.appVersion >= ObroVik.AddIns.Common.XL.ExcelVersion.EXCEL_2007 ? ObroVik.AddIns.Templates.Localization.messages.ProtectedSheet : ObroVik.AddIns.Templates.Localization.messages.ProtectedSheetExcel2000,
                ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort);
        return result;
    }

    public void ShowThreadExMessage()
    {
        ObroVik.AddIns.Common.Messages.ShowError(ObroVik.AddIns.Templates.Localization.messages.ThreadError,
            ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort);
    }

    void ShowHelpAbout()
    {
      if (this.module.StartMode == ObroVik.MSO.OBDELIXStartMode.obdelixSmHelpAbout)
      {
          using (ObroVik.AddIns.Common.ObdelixThreadInfo thr = new ObroVik.AddIns.Common.ObdelixThreadInfo(Consts.GetThreadInfoProperties()))
          {
              ObroVik.AddIns.Common.ObdelixThreadInfoCheck checkThr = new ObroVik.AddIns.Common.ObdelixThreadInfoCheck(false);
              bool bFatalError;
              checkThr.Execute(thr,out bFatalError);
              if (!bFatalError)
              {
                  thr.ShowAboutForm(true);
                  ObroVik.AddIns.Common.obdelixHtmlHelp.ShowHelpWithHostVersion(ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductHelpLink, ObroVik.AddIns.Common.XL.obdelixExcelUtils.Application.HelpUrlOfficeVersion);
              }
          }
      }
    }

    private static bool ShowTrialOrSpecialOffer(ObroVik.AddIns.Common.ObdelixThreadInfo thr, Microsoft.Win32.RegistryKey key)
    {
        if (key != null)
            if (thr.TrialDays > 0)
            {
                if (thr.TrialDays <= 10)
                {
                    if (thr.TrialDays <= 3)
                        ObroVik.AddIns.Templates.specialOffer.Execute();
                    else if (thr.TrialDays > 5)
                    {
                        int startsCount = Convert.ToInt32(key.GetValue("StartsCount", 0));
                        if (startsCount >= 4)
                        {
                            ObroVik.AddIns.Templates.specialOffer.Execute();
                            startsCount = 0;
                        }
                        else
                            startsCount++;
                        key.SetValue("StartsCount", startsCount, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    else
                    {
                        System.Windows.Forms.DialogResult result3 = thr.ShowTrialForm();
                        if (result3 == System.Windows.Forms.DialogResult.OK)
                            return true;
                        else
                            return false;
                    }
                }
                else
                {
                    object value1 = key.GetValue("StartedDate");
                    if (value1 == null || Convert.ToDateTime(key.GetValue("StartedDate", DateTime.Today), System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat) != DateTime.Today)
                    {
                        System.Windows.Forms.DialogResult result3 = thr.ShowTrialForm();
                        if (result3 == System.Windows.Forms.DialogResult.OK)
                        {
                            key.SetValue("StartedDate", DateTime.Today.ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat), Microsoft.Win32.RegistryValueKind.String);
                            return true;
                        }
                        else
                            return false;
                    }
                }
                return true;
            }
                System.Windows.Forms.DialogResult result = thr.ShowTrialForm();
                return result == System.Windows.Forms.DialogResult.OK;
    }
		
    public static void ShowMarketingNoticeIfNeeded()
    {
      ObroVik.AddIns.Common.Marketing.MarketingUtils.ShowMarketingNoticeIfNeeded(Consts.GetThreadInfoProperties());
    }
    
    static AddinManager instance;

    System.Windows.Forms.ImageList imageCmdBar16;

    public void GetRibbonTab(ObroVik.MSO.OBDELIXRibbonTab tab)
    {
      ObroVik.AddIns.Common.Windows.WinAPI.DpiScaleType currentDpiScale = ObroVik.AddIns.Common.Windows.WinAPI.GetSystemDpi;
      this.ribbonGroup = new ObroVik.MSO.OBDELIXRibbonGroup(tab.Container);
      tab.Controls.Add(this.ribbonGroup);
      ribbonGroup.Shared = true;
      ribbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
      ribbonGroup.Ribbons = ObroVik.MSO.OBDELIXRibbons.msrExcelWorkbook;
      ribbonGroup.Caption = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixRibbonGroup1Caption;
      ribbonGroup.Id = "TabIxnenexToolbox.GroupManage";
      if (ObroVik.AddIns.Common.DPIUtils.IsShortRibbonTabNames(module.NativeWindowHandle))
            tab.Caption = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixRibbonCaption144;
      ribbonGroup.Glyph = AddinImages.manage_group;
      this.GetRibbonGroup(this.ribbonGroup);
    }

    public void GetRibbonGroup(ObroVik.MSO.OBDELIXRibbonGroup group)
    {
      if ((!ribbonCreated))
      {
          if ((!(group == null)) && (group.Id == "TabIxnenexToolbox.GroupManage"))
          {
              ObroVik.AddIns.Common.Windows.WinAPI.DpiScaleType currentDpiScale = ObroVik.AddIns.Common.Windows.WinAPI.GetSystemDpi;

              ribbonButton1 = new ObroVik.MSO.OBDELIXRibbonButton(this.module.GetContainer());
              group.Controls.Add(ribbonButton1);
              ribbonButton1.Caption = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixRibbonButton1Caption;
              ribbonButton1.Id = "TabIxnenexToolbox.GroupManage.ButtonWorkbookManager";
              ribbonButton1.Size = ObroVik.MSO.OBDELIXRibbonXControlSize.Large;
              ribbonButton1.ScreenTip = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixRibbonButton1ScreenTip;
              ribbonButton1.SuperTip = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixRibbonButton1SuperTip;
              ribbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
              ribbonButton1.Ribbons = ObroVik.MSO.OBDELIXRibbons.msrExcelWorkbook;
              ribbonButton1.OnClick += new ObroVik.MSO.OBDELIXRibbonOnAction_EventHandler(ribbonButton_OnClick);
              ribbonButton1.Glyph = AddinImages.workbook_manager_all_16_64;
              ribbonCreated = true;
          }
      }
    }

    public void GetCommandBar(ObroVik.MSO.OBDELIXCommandBar bar)
    {
      this.commandBarButton1 = new ObroVik.MSO.OBDELIXCommandBarButton(bar.Container);
      bar.Controls.Add(this.commandBarButton1);

          this.commandBarButton1.BeginGroup = true;
          this.commandBarButton1.Caption = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixCommandBarButton1Caption;
          this.commandBarButton1.ControlTag = "1FCD4384-3AB2-4F17-BA2D-B0BFEFB6600C";
          this.commandBarButton1.ImageList = this.ImageCmdBar16;
          this.commandBarButton1.Image = 0;
          this.commandBarButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
          this.commandBarButton1.Style = ObroVik.MSO.OBDELIXMsoButtonStyle.obdelixMsoButtonAutomatic;
          this.commandBarButton1.TooltipText = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixCommandBarButton1TooltipText;
    this.commandBarButton1.Click += new ObroVik.MSO.OBDELIXClick_EventHandler(this.commandBarButton_Click);

    }

    public void GetCommandBarQuickTools(ObroVik.MSO.OBDELIXCommandBar bar)
    {
    }

    public void GetCommandBarPopup(ObroVik.MSO.OBDELIXCommandBarPopup popup)
    {
      this.commandBarPopupButton1 = new ObroVik.MSO.OBDELIXCommandBarButton(popup.Container);
      popup.Controls.Add(this.commandBarPopupButton1);

          this.commandBarPopupButton1.Caption = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixCommandBarButton2Caption;
          this.commandBarPopupButton1.ControlTag = "7870af2b-05bd-4105-afa2-3b99f9445f63";
          this.commandBarPopupButton1.Image = 0;
          this.commandBarPopupButton1.ImageList = this.ImageCmdBar16;
          this.commandBarPopupButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
          this.commandBarPopupButton1.Style = ObroVik.MSO.OBDELIXMsoButtonStyle.obdelixMsoButtonAutomatic;
    this.commandBarPopupButton1.Click += new ObroVik.MSO.OBDELIXClick_EventHandler(this.commandBarButton_Click);

    }
  }
}
