using System;
using System.Collections.Generic;
using System.Globalization;
using Excel = Microsoft.Office.Interop.Excel;

namespace ObroVik.AddIns.Common.XL
{
    public static class obdelixExcelUtils
    {
        /// <summary>The host Excel of the add-in module, read anew on every call.</summary>
        public static class Application
        {
            private static readonly Dictionary<ExcelVersion, string> years = new Dictionary<ExcelVersion, string> {
                { ExcelVersion.EXCEL_2000, "2000" }, { ExcelVersion.EXCEL_2002, "2002" }, { ExcelVersion.EXCEL_2003, "2003" },
                { ExcelVersion.EXCEL_2007, "2007" }, { ExcelVersion.EXCEL_2010, "2010" }, { ExcelVersion.EXCEL_2013, "2013" },
                { ExcelVersion.EXCEL_2016, "2016" } };

            /// <summary>Null while no add-in module with an Excel host exists.</summary>
            public static Excel._Application excelApp
            {
                get
                {
                    ObroVik.MSO.OBDELIXAddinModule module = ObroVik.MSO.OBDELIXAddinModule.CurrentInstance;
                    return module == null ? null : module.HostApplication as Excel._Application;
                }
            }

            /// <summary>The host's major version; UNKNOWN for a version the add-in doesn't know or no host.</summary>
            public static ExcelVersion appVersion
            {
                get
                {
                    Excel._Application app = excelApp;
                    int major;
                    if (app != null && int.TryParse(app.Version.Split('.')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out major)
                        && years.ContainsKey((ExcelVersion)major))
                        return (ExcelVersion)major;
                    return ExcelVersion.UNKNOWN;
                }
            }

            /// <summary>The year of the host's release, as the online help names it ("2016"); empty if unknown.</summary>
            public static string HelpUrlOfficeVersion
            {
                get
                {
                    string year;
                    return years.TryGetValue(appVersion, out year) ? year : string.Empty;
                }
            }

            /// <summary>"Microsoft Excel 2016".</summary>
            public static string ProductName
            {
                get { return (excelApp.Name + " " + HelpUrlOfficeVersion).TrimEnd(); }
            }

            public static string ProductVersion
            {
                get { return excelApp.Version; }
            }

            /// <summary>
            /// The full version of the host's program file, which tells its build and service pack
            /// level; empty when the file isn't there.
            /// </summary>
            public static string ProductServicePack
            {
                get
                {
                    string exe = System.IO.Path.Combine(excelApp.Path, "EXCEL.EXE");
                    return System.IO.File.Exists(exe) ? System.Diagnostics.FileVersionInfo.GetVersionInfo(exe).ProductVersion : string.Empty;
                }
            }

            /// <summary>The add-in runs in the host's process, so the process tells the host's bitness.</summary>
            public static bool Is64bit
            {
                get { return Environment.Is64BitProcess; }
            }

            /// <summary>The language of the host's user interface.</summary>
            public static CultureInfo excelCulture
            {
                get { return new CultureInfo(excelApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI)); }
            }
        }
    }

    /// <summary>An error of the Excel helpers, with its code.</summary>
    public class EObdelixExcelUtilsException : Exception
    {
        public EObdelixExcelUtilsException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
