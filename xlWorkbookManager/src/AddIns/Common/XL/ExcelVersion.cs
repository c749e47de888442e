/*
 * Excel releases keyed by major version number; excel2010 aliases EXCEL_2010.
 */
namespace ObroVik.AddIns.Common.XL
{
    public enum ExcelVersion {EXCEL_2000 = 9, EXCEL_2002 = 10, EXCEL_2003 = 11, EXCEL_2007 = 12, EXCEL_2010 = 14, EXCEL_2013 = 15, EXCEL_2016 = 16, UNKNOWN = 0, excel2010 = EXCEL_2010};
}
