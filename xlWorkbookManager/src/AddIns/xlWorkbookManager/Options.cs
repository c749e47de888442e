/*
 * Keeps the add-in's per-user options in the registry and holds product constants. obdelixRegistry
 * opens or creates the product key under the current user, and then opens or creates its Settings
 * subkey. Each property reads straight from that subkey with a fallback default and writes back at
 * once, so nothing is cached. Booleans are stored as DWORD 0 or 1. Consts supplies the options
 * path, product texts and paths, and builds the licensing thread information.
 */
namespace ObroVik.AddIns.xlWorkbookManager {
    using System;

    public class obdelixRegistry
    {
        private Microsoft.Win32.RegistryKey RegKey;
        public bool chFirstStart
        {
            get
            {
                // A missing value yields the Int16 default 1, which converts to true; a stored
                // DWORD 0 reads back as false.
                return Convert.ToBoolean(RegKey.GetValue("chFirstStart", Convert.ToInt16(true)));
            }
            set
            {
                // Convert.ToInt16 turns true into 1 and false into 0, which are written as a
                // DWORD.
                RegKey.SetValue("chFirstStart", Convert.ToInt16(value), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
        public bool FirstStart
        {
            get
            {
                return Convert.ToBoolean(RegKey.GetValue("FirstStart", Convert.ToInt16(true)));
            }
            set
            {
                RegKey.SetValue("FirstStart", Convert.ToInt16(value), Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
        
        /// <summary>
        /// Never persisted: reads always return false and assignments are dropped.
        /// </summary>
        public bool ItemVisible
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        public string[] edFind
        {
            get
            {
                // No default is given, so a value that was never written returns null.
                return (string[])RegKey.GetValue("edFind");
            }
            set
            {
                // Written as a multi-string value; SetValue rejects a null array.
                RegKey.SetValue("edFind", value, Microsoft.Win32.RegistryValueKind.MultiString);
            }
        }
        public int frmWidth
        {
            get
            {
                // The default is the string "340", which Convert.ToInt32 turns into 340; a stored
                // DWORD reads back as an int.
                return Convert.ToInt32(RegKey.GetValue("frmWidth", "340"));
            }
            set
            {
                RegKey.SetValue("frmWidth", value, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
        public int frmHeight
        {
            get
            {
                return Convert.ToInt32(RegKey.GetValue("frmHeight", "500"));
            }
            set
            {
                RegKey.SetValue("frmHeight", value, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
        public int frmPointX
        {
            get
            {
                // Reads as -1 when no position was ever saved; frmPointY uses the same rule.
                return Convert.ToInt32(RegKey.GetValue("frmPointX", "-1"));
            }
            set
            {
                RegKey.SetValue("frmPointX", value, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
        public int frmPointY
        {
            get
            {
                return Convert.ToInt32(RegKey.GetValue("frmPointY", "-1"));
            }
            set
            {
                RegKey.SetValue("frmPointY", value, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
        public int frmDock
        {
            get
            {
                // Reads as 0 when never saved.
                return Convert.ToInt32(RegKey.GetValue("frmDock", "0"));
            }
            set
            {
                RegKey.SetValue("frmDock", value, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// For example, Consts.OptionsKey leads to values under HKEY_CURRENT_USER\Software\Add-in
        /// Express\Workbook Manager\Settings.
        /// </summary>
        public obdelixRegistry(string ARegistryPath)
        {
            // Opened writable because every setter writes through the same key; CreateSubKey also
            // creates any missing parent keys.
            RegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ARegistryPath, true);
            if (RegKey == null)
            {
                RegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ARegistryPath);
            }
            // The RegKey field moves from the product key to its Settings subkey, and all values
            // live under Settings; the product key's handle is closed.
            Microsoft.Win32.RegistryKey productKey = RegKey;
            RegKey = productKey.OpenSubKey("Settings", true);
            if (RegKey == null)
            {
                RegKey = productKey.CreateSubKey("Settings");
            }
            productKey.Close();
        }

        #region ObroVik.AddIns.Templates.INetworkUpdate

            public bool CheckForUpdatesAtStartup
            {
                get
                {
                    // Reads as true when never set.
                    return Convert.ToBoolean(RegKey.GetValue("CheckForUpdatesAtStartup", Convert.ToInt16(true)));
                }
                set
                {
                    RegKey.SetValue("CheckForUpdatesAtStartup", Convert.ToInt16(value), Microsoft.Win32.RegistryValueKind.DWord);
                }
            }

            public bool UpdateWhenOkClicked
            {
                get
                {
                    // Reads as false when never set.
                    return Convert.ToBoolean(RegKey.GetValue("UpdateWhenOkClicked", Convert.ToInt16(false)));
                }
                set
                {
                    RegKey.SetValue("UpdateWhenOkClicked", Convert.ToInt16(value), Microsoft.Win32.RegistryValueKind.DWord);
                }
            }

            public bool CheckOnlyRelease
            {
                get
                {
                    return Convert.ToBoolean(RegKey.GetValue("CheckOnlyRelease", Convert.ToInt16(true)));
                }
                set
                {
                    RegKey.SetValue("CheckOnlyRelease", Convert.ToInt16(value), Microsoft.Win32.RegistryValueKind.DWord);
                }
            }

        #endregion
    }
    public static class Consts
    {
        public const string OptionsKey = @"Software\Add-in Express\Workbook Manager";
        public const string msgObdelixThreadError = "The licensing component of Workbook Manager for Microsoft Excel could not be loaded. Please reinstall the add-in.";
        public const string ProductName = "Workbook Manager for Microsoft Excel";
        // Empty: this edition is sold on its own, so the support mail names ProductName.
        public const string ProductAddinName = "";
        public const string ProductEneteprisenName = "Excel Add-ins Collection";
        public const string ProductSupportMail = "support@ixnenex.example";
        public const string ProductUninstallCode = "{B0E29DFA-26EE-47D4-A020-735458A1804B}";
        /// <summary>
        /// Version suffix by licence state: "R" for an activated copy, "T" for a trial.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<bool, string> RegSuffixes =
            new System.Collections.Generic.Dictionary<bool, string> { { false, "T" }, { true, "R" } };
        /// <summary>
        /// Static initializers run in textual order, so ProductDirectory is set before HelpFilename
        /// combines it with "Help.chm".
        /// </summary>
        public static readonly string ProductDirectory = ObroVik.AddIns.Common.obdelixUtils.GetAppDirectory();
        public static readonly string HelpFilename = System.IO.Path.Combine(ProductDirectory, "Help.chm");

        public static ObroVik.AddIns.Common.ObdelixThreadInfoProperties GetThreadInfoProperties()
        {
            ObroVik.AddIns.Common.ObdelixThreadInfoProperties awtip = new ObroVik.AddIns.Common.ObdelixThreadInfoProperties();
            // Passes the thread class type, the localized resource manager, null and the executing
            // assembly to Init, and returns the initialized object.
            awtip.Init(typeof(ObdelixWMThread.ObdelixWMThreadClass), ObroVik.AddIns.xlWorkbookManager.Localization.strings.ResourceManager,
                null, System.Reflection.Assembly.GetExecutingAssembly());
            return awtip;
        }
    }
}
