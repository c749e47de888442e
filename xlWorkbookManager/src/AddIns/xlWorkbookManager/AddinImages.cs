namespace ObroVik.AddIns.xlWorkbookManager {
    using System.Drawing;

    /// <summary>
    /// The add-in's own pictures: the Workbook Manager icon (ribbon button, command bar, message
    /// boxes) and the ribbon group's picture. Blank placeholders, each made once.
    /// </summary>
    internal static class AddinImages
    {
        static Bitmap workbookManager, manageGroup;

        internal static Bitmap workbook_manager_all_16_64
        {
            get { return workbookManager ?? (workbookManager = new Bitmap(32, 32)); }
        }

        internal static Bitmap manage_group
        {
            get { return manageGroup ?? (manageGroup = new Bitmap(16, 16)); }
        }
    }
}
