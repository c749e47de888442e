// Stand-in for Excel's reading and writing of workbook files (Microsoft.Office.Interop.Excel):
// cell values, bold, horizontal alignment, sheet names, order and visibility, through ClosedXML.
// ClosedXML stores worksheets only, so chart, dialog and Excel 4 macro sheets are written as
// empty worksheets, their kinds kept in the custom document property "SheetKinds".
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    internal static class XlFile
    {
        const string KindsProperty = "SheetKinds";

        internal static void Load(WorkbookClass wb, string file)
        {
            try
            {
                using (var stream = File.OpenRead(file))
                using (var x = new XLWorkbook(stream))
                {
                    var kinds = x.CustomProperties.Where(p => p.Name == KindsProperty).Select(p => Convert.ToString(p.Value)).FirstOrDefault() ?? "";
                    var kindOf = kinds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('='))
                        .ToDictionary(p => int.Parse(p[0]), p => (XlSheetType)int.Parse(p[1]));
                    foreach (var ws in x.Worksheets)
                    {
                        XlSheetType kind;
                        var sheet = wb.NewSheet(kindOf.TryGetValue(ws.Position, out kind) ? kind : XlSheetType.xlWorksheet, ws.Name);
                        sheet.Vis = ws.Visibility == XLWorksheetVisibility.Hidden ? XlSheetVisibility.xlSheetHidden
                            : ws.Visibility == XLWorksheetVisibility.VeryHidden ? XlSheetVisibility.xlSheetVeryHidden : XlSheetVisibility.xlSheetVisible;
                        wb.List.Add(sheet);
                        if (ws.TabActive && sheet.Vis == XlSheetVisibility.xlSheetVisible) wb.Current = sheet;
                        var w = sheet as WorksheetClass;
                        if (w == null || kindOf.ContainsKey(ws.Position)) continue;
                        // Only the value, bold and horizontal alignment are read back here. Column
                        // widths that Save writes are not restored, unlike Excel, which keeps them
                        // with the file.
                        foreach (var c in ws.CellsUsed())
                        {
                            var cell = w.CellAt(c.Address.RowNumber, c.Address.ColumnNumber, true);
                            cell.Value = Read(c.Value);
                            cell.Bold = c.Style.Font.Bold;
                            var align = c.Style.Alignment.Horizontal;
                            if (align == XLAlignmentHorizontalValues.Center) cell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                            if (align == XLAlignmentHorizontalValues.Left) cell.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                            if (align == XLAlignmentHorizontalValues.Right) cell.HorizontalAlignment = XlHAlign.xlHAlignRight;
                        }
                    }
                    if (wb.Current == null) wb.Current = wb.List.FirstOrDefault(s => s.Vis == XlSheetVisibility.xlSheetVisible);
                }
            }
            catch (Exception ex) when (!(ex is System.Runtime.InteropServices.COMException))
            {
                throw Xl.Com(string.Format("Excel cannot open the file '{0}': {1}", Path.GetFileName(file), ex.Message));
            }
            if (wb.Current == null) throw Xl.Com(string.Format("Excel cannot open the file '{0}': it has no visible sheet.", Path.GetFileName(file)));
        }

        static object Read(XLCellValue v)
        {
            switch (v.Type)
            {
                case XLDataType.Text: return v.GetText();
                case XLDataType.Number: return v.GetNumber();
                case XLDataType.Boolean: return v.GetBoolean();
                case XLDataType.DateTime: return v.GetDateTime();
                case XLDataType.TimeSpan: return v.GetTimeSpan().TotalDays;
                // In this stub an error cell gives the name of ClosedXML's error value as a
                // string. Excel's Range.Value gives an Int32 error code for such a cell instead.
                case XLDataType.Error: return v.GetError().ToString();
                default: return null;
            }
        }

        internal static void Save(WorkbookClass wb, string file)
        {
            try
            {
                using (var x = new XLWorkbook())
                {
                    string kinds = "";
                    foreach (var sheet in wb.List)
                    {
                        var ws = x.Worksheets.Add(sheet.Name);
                        ws.Visibility = sheet.Vis == XlSheetVisibility.xlSheetHidden ? XLWorksheetVisibility.Hidden
                            : sheet.Vis == XlSheetVisibility.xlSheetVeryHidden ? XLWorksheetVisibility.VeryHidden : XLWorksheetVisibility.Visible;
                        if (sheet == wb.Current) ws.SetTabActive();
                        if (sheet.Kind != XlSheetType.xlWorksheet) kinds += ws.Position + "=" + (int)sheet.Kind + ",";
                        var w = sheet as WorksheetClass;
                        if (w == null) continue;
                        foreach (var pair in w.Store)
                        {
                            var c = ws.Cell((int)(pair.Key >> 20), (int)(pair.Key & 0xFFFFF));
                            c.Value = Write(pair.Value.Value);
                            if (pair.Value.Bold) c.Style.Font.Bold = true;
                            var align = pair.Value.HorizontalAlignment;
                            if (align != null)
                                c.Style.Alignment.Horizontal = (XlHAlign)align == XlHAlign.xlHAlignCenter ? XLAlignmentHorizontalValues.Center
                                    : (XlHAlign)align == XlHAlign.xlHAlignLeft ? XLAlignmentHorizontalValues.Left
                                    : (XlHAlign)align == XlHAlign.xlHAlignRight ? XLAlignmentHorizontalValues.Right : XLAlignmentHorizontalValues.General;
                        }
                        foreach (var width in w.Widths) ws.Column(width.Key).Width = width.Value;
                    }
                    if (kinds != "") x.CustomProperties.Add(KindsProperty, kinds);
                    using (var stream = File.Create(file)) x.SaveAs(stream);
                }
            }
            catch (Exception ex)
            {
                throw Xl.Com(string.Format("Microsoft Excel cannot save '{0}': {1}", Path.GetFileName(file), ex.Message));
            }
        }

        static XLCellValue Write(object v)
        {
            if (v == null) return Blank.Value;
            if (v is string) return (string)v;
            if (v is bool) return (bool)v;
            if (v is DateTime) return (DateTime)v;
            if (v is IConvertible && !(v is char)) return Convert.ToDouble(v);
            return v.ToString();
        }
    }
}
