using Excel = Microsoft.Office.Interop.Excel;
using messages = ObroVik.AddIns.Templates.Localization.messages;

namespace ObroVik.AddIns.Common.XL
{
    /// <summary>What the host must offer before a command starts, checked against the host of the add-in module.</summary>
    public static class LaunchConditions
    {
        public enum lcKind { ExcelVersionExpected, ActiveWorkbookRequired, lcXLWorksheet }

        public enum CheckResult { Success, Fail, crFail = Fail }

        /// <summary>On the first condition that fails, its message is shown under the caption.</summary>
        public static CheckResult Check(string caption, params lcKind[] kinds)
        {
            string message = string.Empty;
            CheckResult result = Check(ref message, kinds);
            if (result == CheckResult.Fail)
                Messages.ShowWarning(message, caption);
            return result;
        }

        /// <summary>On the first condition that fails, its message is handed back, not shown.</summary>
        public static CheckResult Check(ref string message, params lcKind[] kinds)
        {
            foreach (lcKind kind in kinds)
                if (!Passes(kind))
                {
                    message = kind == lcKind.ExcelVersionExpected ? messages.ExcelVersionExpected
                        : kind == lcKind.ActiveWorkbookRequired ? messages.ActiveWorkbookRequired : messages.WorksheetRequired;
                    return CheckResult.Fail;
                }
            return CheckResult.Success;
        }

        /// <summary>
        /// True when the user started Excel, not a program driving it; else the message is shown
        /// under the caption.
        /// </summary>
        public static bool IsUserControlWhenRibbonClick(string caption)
        {
            Excel._Application app = obdelixExcelUtils.Application.excelApp;
            if (app != null && app.UserControl)
                return true;
            Messages.ShowWarning(messages.UserControlRequired, caption);
            return false;
        }

        private static bool Passes(lcKind kind)
        {
            if (kind == lcKind.ExcelVersionExpected)
                return obdelixExcelUtils.Application.appVersion != ExcelVersion.UNKNOWN;
            Excel._Application app = obdelixExcelUtils.Application.excelApp;
            if (app == null)
                return false;
            object target = kind == lcKind.ActiveWorkbookRequired ? app.ActiveWorkbook : app.ActiveSheet;
            bool passes = kind == lcKind.ActiveWorkbookRequired ? target != null : target is Excel.Worksheet;
            obdelixUtils.ReleaseComObject(target);
            return passes;
        }
    }
}
