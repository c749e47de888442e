// Stand-in for the Excel interop's COM shapes (Microsoft.Office.Interop.Excel): the interfaces,
// enums and event delegates that the add-in and the framework name.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetType { xlWorksheet = -4167, xlChart = -4109, xlDialogSheet = -4116, xlExcel4MacroSheet = 3, xlExcel4IntlMacroSheet = 4 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlBuiltInDialog { xlDialogOpen = 1, xlDialogSaveAs = 5, xlDialogPageSetup = 7, xlDialogPrint = 8, xlDialogSaveWorkbook = 145, xlDialogChartWizard = 288 }
    public enum XlHAlign { xlHAlignGeneral = 1, xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlSaveConflictResolution { xlUserResolution = 1, xlLocalSessionChanges = 2, xlOtherSessionChanges = 3 }
    public enum XlProtectedViewCloseReason { xlProtectedViewCloseNormal = 0, xlProtectedViewCloseEdit = 1, xlProtectedViewCloseForced = 2 }
    /// <summary>
    /// Only the range source is defined here, while Excel's enumeration has further source kinds.
    /// </summary>
    public enum XlListObjectSourceType { xlSrcRange = 1 }
    public enum XlYesNoGuess { xlGuess = 0, xlYes = 1, xlNo = 2 }

    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookNewSheetEventHandler(Workbook Wb, object Sh);
    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_ProtectedViewWindowActivateEventHandler(ProtectedViewWindow Pvw);
    public delegate void AppEvents_ProtectedViewWindowDeactivateEventHandler(ProtectedViewWindow Pvw);
    public delegate void AppEvents_ProtectedViewWindowBeforeCloseEventHandler(ProtectedViewWindow Pvw, XlProtectedViewCloseReason Reason, ref bool Cancel);

    public interface AppEvents_Event
    {
        event AppEvents_NewWorkbookEventHandler NewWorkbook;
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_WorkbookNewSheetEventHandler WorkbookNewSheet;
        event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;
        event AppEvents_ProtectedViewWindowDeactivateEventHandler ProtectedViewWindowDeactivate;
        event AppEvents_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;
    }

    public interface _Application
    {
        string Name { get; }
        string Version { get; }
        int Hwnd { get; }
        bool ScreenUpdating { get; set; }
        /// <summary>
        /// UserControl can only be read here, while in Excel it can also be set.
        /// </summary>
        bool UserControl { get; }
        string Path { get; }
        string PathSeparator { get; }
        string TemplatesPath { get; }
        LanguageSettings LanguageSettings { get; }
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        object ActiveSheet { get; }
        Sheets Sheets { get; }
        Sheets Worksheets { get; }
        Sheets Excel4MacroSheets { get; }
        Sheets Excel4IntlMacroSheets { get; }
        Dialogs Dialogs { get; }
        RecentFiles RecentFiles { get; }
        CommandBars CommandBars { get; }
    }
    public interface Application : _Application, AppEvents_Event { }

    public interface _Workbook
    {
        string Name { get; }
        string FullName { get; }
        Sheets Sheets { get; }
        Sheets Worksheets { get; }
        Windows Windows { get; }
        object ActiveSheet { get; }
        /// <summary>
        /// Saved can only be read through this interface, while Excel's Workbook also lets it be
        /// set.
        /// </summary>
        bool Saved { get; }
        void Activate();
        void Save();
        void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null);
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }
    public interface Workbook : _Workbook { }

    /// <summary>What every kind of sheet has in common (the stand-in's own grouping).</summary>
    public interface _Sheet
    {
        string Name { get; set; }
        XlSheetVisibility Visible { get; set; }
        void Activate();
    }
    public interface _Worksheet : _Sheet
    {
        XlSheetType Type { get; }
        Range Cells { get; }
        Range UsedRange { get; }
        Range get_Range(object Cell1, object Cell2 = null);
        bool ProtectContents { get; }
        ListObjects ListObjects { get; }
    }
    public interface Worksheet : _Worksheet { }
    public interface _Chart : _Sheet { }
    public interface DialogSheet : _Sheet { }
}
