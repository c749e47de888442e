/*
 * Static helpers for releasing COM references without null checks at call sites, reporting the
 * executing assembly's version and folder, fetching a running OLE object by ProgID, and comparing
 * strings with null and empty treated as equal. GetActiveOleObject turns one COM error into a null
 * result, so callers test for null instead of catching that case.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObroVik.AddIns.Common
{
    public static class obdelixUtils
    {
        /// <summary>
        /// Returns the remaining reference count, or 0 for null or an object that is not a COM
        /// object, so it can be called on variables that were never assigned.
        /// </summary>
        public static int ReleaseComObject(object o)
        {
            if (o != null && Marshal.IsComObject(o))
                return Marshal.ReleaseComObject(o);

            return 0;
        }

        public static string GetAppVersion()
        {
            Assembly AssemblyInst = Assembly.GetExecutingAssembly();
            System.Version Vers = AssemblyInst.GetName().Version;
            string toRet = String.Format("{0}.{1}.{2}.{3}", Vers.Major, Vers.Minor, Vers.Build, Vers.Revision);
            return toRet;
        }

        public static string GetAppDirectory()
        {
            string appDir = string.Empty;
            Assembly assemblyInstance = Assembly.GetExecutingAssembly();
            // CodeBase is a file URI; taking its Path and unescaping it turns sequences such as
            // %20 back into characters before the directory is split off.
            var codeBaseUri = new UriBuilder(assemblyInstance.CodeBase);
            string executingAssemblyPathName = Uri.UnescapeDataString(codeBaseUri.Path);
            appDir = Path.GetDirectoryName(executingAssemblyPathName);
            return appDir;
        }

        public static object GetActiveOleObject(string progID)
        {
            object oRes = null;
            try
            {
                oRes = Marshal.GetActiveObject(progID);
            }
            catch (COMException e)
            {
                //0x800401E3
                if (-2147221021 == e.ErrorCode)
                {
                    oRes = null;
                }
                else throw;
            }
            return oRes;
        }
    }

    /// <summary>
    /// Helpers that treat null and empty strings as the same value.
    /// </summary>
    public static class StrUtils
    {
        public static bool Equals(string a, string b)
        {
            // Null and "" compare equal here, e.g. Equals(null, "") is true while
            // string.Equals(null, "") is false.
            return (string.Equals(a, b) || (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b)));
        }
        public static bool Equals(string a, string b, StringComparison comparisonType)
        {
            // Same null-or-empty rule, with the given comparison used for non-empty strings.
            return (string.Equals(a, b, comparisonType) || (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b)));
        }
    }
}
