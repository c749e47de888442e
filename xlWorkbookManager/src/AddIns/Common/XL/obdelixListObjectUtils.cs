/*
 * Works with an Excel ListObject (table) held as a plain object, reaching every member late-bound
 * through Type.InvokeMember, so a wrong member name or type fails only at run time. It reads the
 * table's ranges, row and column counts, header presence and SharePoint link, adds rows and
 * resizes it. Methods that fetch intermediate COM objects release them in finally blocks, while
 * ranges handed back are left for the caller to release. Resizing by sizes rebuilds the table
 * range from its current first row and adds one row when HasHeaderRow finds a header.
 */
using System;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;

namespace ObroVik.AddIns.Common.XL
{
    public static class obdelixListObjectUtils
    {
        /// <summary>
        /// Returns a range spanning all added rows; the caller owns it and must release it.
        /// </summary>
        public static Excel.Range ListObjectAddRows(object AListObject, int ARowsCount)
        {
            object oXLListRows = null;
            object oXLListRow = null;
            Excel.Range oXLListRow_Range = null;
            Excel.Range oXLDataBodyRangeRows = null;
            Excel.Range oXLDataBodyRangeRows_Resized = null;
            try
            {
                oXLListRows = AListObject.GetType().InvokeMember(
                            "ListRows",
                            BindingFlags.GetProperty,
                            null,
                            AListObject,
                            null);
                // Add with a missing position appends one row at the bottom of the table.
                oXLListRow = oXLListRows.GetType().InvokeMember(
                        "Add",
                        System.Reflection.BindingFlags.InvokeMethod,
                        null,
                        oXLListRows,
                        new object[] { System.Reflection.Missing.Value });
                oXLListRow_Range = (Excel.Range)oXLListRow.GetType().InvokeMember(
                                                    "Range",
                                                    BindingFlags.GetProperty,
                                                    null,
                                                    oXLListRow,
                                                    null);
                // One row already exists from Add; the remaining ARowsCount - 1 rows are inserted
                // at it by shifting cells down, so the added row, and its range, move below them. A
                // count of 1 or less inserts nothing more.
                if (ARowsCount > 1)
                {
                    oXLDataBodyRangeRows = oXLListRow_Range.get_Resize(ARowsCount - 1, System.Reflection.Missing.Value);
                    oXLDataBodyRangeRows.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                }

                // For example, with ARowsCount 5, one row is added, four are inserted, and this
                // range covers all five, starting at the first inserted row.
                oXLDataBodyRangeRows_Resized = oXLListRow_Range.get_Offset(1 - ARowsCount, 0).get_Resize(ARowsCount, System.Reflection.Missing.Value);

                return oXLDataBodyRangeRows_Resized;
            }
            catch
            {
                throw;
            }
            finally
            {
                // oXLDataBodyRangeRows is still null, so nothing is released for it, when
                // ARowsCount is 1 or less.
                obdelixUtils.ReleaseComObject(oXLDataBodyRangeRows);
                obdelixUtils.ReleaseComObject(oXLListRow_Range);
                obdelixUtils.ReleaseComObject(oXLListRow);
                obdelixUtils.ReleaseComObject(oXLListRows);
            }
        }

        /// <summary>
        /// The as-cast yields null when the property value is not an Excel.Range; the returned
        /// range is the caller's to release.
        /// </summary>
        public static Excel.Range Get_DataBodyRange(object AListObject)
        {
            return AListObject.GetType().InvokeMember(
                "DataBodyRange",
                BindingFlags.GetProperty,
                null,
                AListObject,
                null) as Excel.Range;
        }
        public static Excel.Range Get_HeaderRowRange(object AListObject)
        {
            return AListObject.GetType().InvokeMember(
                "HeaderRowRange",
                BindingFlags.GetProperty,
                null,
                AListObject,
                null) as Excel.Range;
        }
        public static Excel.Range Get_TotalsRowRange(object AListObject)
        {
            return AListObject.GetType().InvokeMember(
                "TotalsRowRange",
                BindingFlags.GetProperty,
                null,
                AListObject,
                null) as Excel.Range;
        }
        public static Excel.Range Get_InsertRowRange(object AListObject)
        {
            return AListObject.GetType().InvokeMember(
                "InsertRowRange",
                BindingFlags.GetProperty,
                null,
                AListObject,
                null) as Excel.Range;
        }
        public static Excel.Range Get_Range(object AListObject)
        {
            return AListObject.GetType().InvokeMember(
                "Range",
                BindingFlags.GetProperty,
                null,
                AListObject,
                null) as Excel.Range;
        }

        /// <summary>
        /// Passes a caller-owned range to the table's own Resize; nothing is released here.
        /// </summary>
        public static void Resize(object AListObject, Excel.Range NewListObjectRange)
        {
            AListObject.GetType().InvokeMember(
                "Resize",
                BindingFlags.InvokeMethod,
                null,
                AListObject,
                new object[] { NewListObjectRange });
        }
        /// <summary>
        /// The sizes describe the data body only; the header row, if any, is added on top.
        /// </summary>
        public static void Resize(object AListObject, int ADataBodyRangeRowSize, int ADataBodyRangeColumnSize)
        {
            Excel.Range oNewRange = null;
            Excel.Range oRange = null;
            Excel.Range oRangeRow = null;

            int iHeaderRangeRowsSize = 0;

            try
            {
                // Sizes of zero or less are raised to 1, so the new range always has at least one
                // data row and one column.
                if (ADataBodyRangeRowSize <= 0)
                    ADataBodyRangeRowSize = 1;

                if (ADataBodyRangeColumnSize <= 0)
                    ADataBodyRangeColumnSize = 1;

                // Example: a 5 x 3 data body on a table with a header becomes a 6 x 3 range.
                iHeaderRangeRowsSize = HasHeaderRow(AListObject) ? 1 : 0;

                oRange = Get_Range(AListObject);
                // Starting from row 1 of the whole table range keeps the table's top-left corner
                // in place.
                oRangeRow = (Excel.Range)oRange.Rows[1, System.Reflection.Missing.Value];

                oNewRange = oRangeRow.get_Resize(ADataBodyRangeRowSize + iHeaderRangeRowsSize, ADataBodyRangeColumnSize);
                Resize(AListObject, oNewRange);
            }
            finally
            {
                obdelixUtils.ReleaseComObject(oRange);
                obdelixUtils.ReleaseComObject(oNewRange);
                obdelixUtils.ReleaseComObject(oRangeRow);
            }
        }

        /// <summary>
        /// Reads SharePointURL; a null or empty value means not linked.
        /// </summary>
        public static bool IsLinked(object AListObject)
        {
            try
            {
                return !string.IsNullOrEmpty((string)AListObject.GetType().InvokeMember(
                "SharePointURL",
                BindingFlags.GetProperty,
                null,
                AListObject,
                null));
            }
            catch
            {
                // Any failure, including a non-string value breaking the cast, is reported as not
                // linked.
                return false;
            }
        }
        /// <summary>
        /// Treats a null HeaderRowRange as no header row; errors from the call are not caught here.
        /// </summary>
        public static bool HasHeaderRow(object AListObject)
        {
            object oRange = null;
            try
            {
                oRange = AListObject.GetType().InvokeMember(
                            "HeaderRowRange",
                            BindingFlags.GetProperty,
                            null,
                            AListObject,
                            null);
                return (oRange != null);
            }
            finally
            {
                obdelixUtils.ReleaseComObject(oRange);
            }
        }
        public static int GetListRowsCount(object AListObject)
        {
            object oXLListRows = null;
            int iRowsCount = 0;

            try
            {
                oXLListRows = AListObject.GetType().InvokeMember(
                            "ListRows",
                            BindingFlags.GetProperty,
                            null,
                            AListObject,
                            null);
                // The unboxing cast throws InvalidCastException unless Count comes back as a boxed
                // int.
                iRowsCount = (int)oXLListRows.GetType().InvokeMember(
                        "Count",
                        System.Reflection.BindingFlags.GetProperty,
                        null,
                        oXLListRows,
                        null); 
                return iRowsCount;
            }
            finally
            {
                obdelixUtils.ReleaseComObject(oXLListRows);
            }
        }
        public static int GetListColumnsCount(object AListObject)
        {
            object oXLListColumns = null;
            int iColumnsCount = 0;

            try
            {
                oXLListColumns = AListObject.GetType().InvokeMember(
                            "ListColumns",
                            BindingFlags.GetProperty,
                            null,
                            AListObject,
                            null);
                // Same unboxing rule as the row count: Count must come back as a boxed int.
                iColumnsCount = (int)oXLListColumns.GetType().InvokeMember(
                        "Count",
                        System.Reflection.BindingFlags.GetProperty,
                        null,
                        oXLListColumns,
                        null); 
                return iColumnsCount;
            }
            finally
            {
                obdelixUtils.ReleaseComObject(oXLListColumns);
            }
        }
    }
}
