/*
 * Acts as the COM-registered add-in module that Excel loads, and connects its toolbar, ribbon and
 * update settings to an AddinManager. The constructor runs in a fixed order. It builds the
 * designer components, replaces their captions with localized strings, applies the shared skin and
 * then creates the manager with this module. On hosts below major version 12 it renames the
 * command bars and has the manager fill them at once. Newer hosts have their ribbon tab filled by
 * the manager just before each ribbon is created. The INetworkUpdate members forward to the base
 * module or read and write the manager's Reg settings object.
 */
namespace ObroVik.AddIns.xlWorkbookManager {
    using __xlWorkbookManager__AddinModuleBase = ObroVik.MSO.OBDELIXAddinModule;
    using System.Net;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using ObroVik.AddIns.Templates;
    using ObroVik.MSO;


    /// <summary>
    ///   Add-in Express Add-in Module
    /// </summary>
    [Guid("4CCBF8B2-BC25-4668-8C2D-891A32A80C91")]
    [ProgId("xlWorkbookManager.AddinModule")]
    public class AddinModule : 
        __xlWorkbookManager__AddinModuleBase, 
        ObroVik.AddIns.Common.IMainModule,
        INetworkUpdate

    {
        /// <summary>
        /// Created in the constructor after the components exist; CreateCommandBar and CreateRibbon
        /// check it for null, but the INetworkUpdate properties read manager.Reg directly.
        /// </summary>
        AddinManager manager;

        public ObroVik.MSO.OBDELIXCommandBar obdelixCommandBar1;
        public ObroVik.MSO.OBDELIXRibbonTab obdelixRibbonTab1;
        public ObroVik.MSO.OBDELIXExcelAppEvents excelEvents;
        public ObroVik.MSO.OBDELIXCommandBar obdelixCmdBarPopup;
        private ObroVik.MSO.OBDELIXCommandBarPopup obdelixCommandBarPopup1;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///   Add-in Express Add-in Module constructor
        /// </summary>
        public AddinModule()
            : base()
        {
            // Runs before any control is created, so controls built later use themed rendering.
            System.Windows.Forms.Application.EnableVisualStyles();

            // The skin assembly is registered before the skin name is assigned below, so that name
            // can be found among the registered skins.
            DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.ABSkin2015).Assembly);
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to the tab, bars and popup that
            // InitializeComponent creates.
            applyLanguage();
            // Replaces the designer's "Blue_buttons" skin with the shared skin name.
            defaultLookAndFeel1.LookAndFeel.SkinName = ObroVik.AddIns.Common.DPIImages.SkinName;

            RegistryKey = Consts.OptionsKey;
            manager = new AddinManager(this);

            // Registration goes under the current user, not all users.
            RegisterForAllUsers = false;

            // Only hosts below major version 12 get the command bar path; newer hosts are handled
            // through OnRibbonBeforeCreate instead.
            if (HostMajorVersion < 12)
            {
                // Must run before CreateCommandBar so the manager receives the single-edition
                // names, and it overrides the names just set by applyLanguage.
                InitCommandBar();
                CreateCommandBar();
            }
        }

        /// <summary>
        /// Overwrites the designer's literal captions and bar names with localized resource
        /// strings; the add-in name changes here as well.
        /// </summary>
        private void applyLanguage()
        {
            AddinName = ObroVik.AddIns.xlWorkbookManager.Localization.ui.AddinName;
            obdelixRibbonTab1.Caption = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixRibbonCaption;
            obdelixCommandBar1.CommandBarName = ObroVik.AddIns.xlWorkbookManager.Localization.ui.cmdBarCommandBarName;
            obdelixCmdBarPopup.CommandBarName = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixCmdBarPopupCommandBarName;
            obdelixCommandBarPopup1.Caption = ObroVik.AddIns.xlWorkbookManager.Localization.ui.obdelixCommandBarPopup1Caption;
        }
        /// <summary>
        /// Gives the toolbar and the popup the same single-edition name and a control tag that
        /// differs from the designer's tag.
        /// </summary>
        private void InitCommandBar()
        {
            obdelixCommandBar1.CommandBarName = ObroVik.AddIns.xlWorkbookManager.Localization.ui.cmdBarCommandBarNameSingle;
            obdelixCommandBarPopup1.Caption = ObroVik.AddIns.xlWorkbookManager.Localization.ui.cmdBarCommandBarNameSingle;
            obdelixCommandBarPopup1.ControlTag = "IXNENEX.SINGLE.ADDINS.TOOLBAR";
        }

        /// <summary>
        ///   Required by the Visual Studio Component Designer
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.obdelixCommandBar1 = new ObroVik.MSO.OBDELIXCommandBar(this.components);
            this.obdelixRibbonTab1 = new ObroVik.MSO.OBDELIXRibbonTab(this.components);
            this.excelEvents = new ObroVik.MSO.OBDELIXExcelAppEvents(this.components);
            this.obdelixCmdBarPopup = new ObroVik.MSO.OBDELIXCommandBar(this.components);
            this.obdelixCommandBarPopup1 = new ObroVik.MSO.OBDELIXCommandBarPopup(this.components);
            this.defaultLookAndFeel1 = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            // 
            // obdelixCommandBar1
            // 
            this.obdelixCommandBar1.CommandBarName = "IxneNex.com";
            this.obdelixCommandBar1.CommandBarTag = "80768703-dc9d-47b7-a80c-90452d4957c8";
            this.obdelixCommandBar1.SupportedApps = ObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel;
            this.obdelixCommandBar1.UpdateCounter = 31;
            // 
            // obdelixRibbonTab1
            // 
            this.obdelixRibbonTab1.Caption = "Ixnenex Utilities";
            this.obdelixRibbonTab1.Id = "TabIxnenexToolbox";
            this.obdelixRibbonTab1.Ribbons = ObroVik.MSO.OBDELIXRibbons.adxrbExcelWorkbook;
            this.obdelixRibbonTab1.Shared = true;
            // 
            // obdelixCmdBarPopup
            // 
            this.obdelixCmdBarPopup.CommandBarName = "Worksheet Menu Bar";
            this.obdelixCmdBarPopup.CommandBarTag = "24229ccd-67f8-4579-af51-f90ebb2fdd21";
            this.obdelixCmdBarPopup.Controls.Add(this.obdelixCommandBarPopup1);
            this.obdelixCmdBarPopup.SupportedApps = ObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel;
            this.obdelixCmdBarPopup.UpdateCounter = 36;
            // 
            // obdelixCommandBarPopup1
            // 
            this.obdelixCommandBarPopup1.Caption = "IxneNex.com";
            this.obdelixCommandBarPopup1.ControlTag = "IXNENEX.ADDINS.TOOLBAR";
            this.obdelixCommandBarPopup1.UpdateCounter = 9;
            // 
            // defaultLookAndFeel1
            // 
            this.defaultLookAndFeel1.LookAndFeel.SkinName = "Blue_buttons";
            // 
            // AddinModule
            // 
            this.AddinName = "Ixnenex.com Workbook Manager for Microsoft Excel";
            this.SupportedApps = ObroVik.MSO.OBDELIXOfficeHostApp.ohaExcel;
            this.HandleShortcuts = true;
            this.Namespace = "http://schemas.add-in-express.com/excel/customui";
            this.OnRibbonBeforeCreate += new ObroVik.MSO.OBDELIXRibbonBeforeCreate_EventHandler(this.AddinModule_OnRibbonBeforeCreate);
            this.AddinStartupComplete += new ObroVik.MSO.OBDELIXEvents_EventHandler(this.AddinModule_AddinStartupComplete);

        }

        /// <summary>
        ///   Required by the Add-in Express add-in module
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer() 
        {
            // Normally InitializeComponent has already created the container; this only covers a
            // call that comes before it.
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }

        /// <summary>
        /// Called on COM registration and unregistration of the assembly; both hooks only forward
        /// the type to the base module's static methods.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction()] 
        public static void AddinRegister(System.Type t) { 
            __xlWorkbookManager__AddinModuleBase.OBDELIXRegister(t); 
        } 
        
        [System.Runtime.InteropServices.ComUnregisterFunction()] 
        public static void AddinUnregister(System.Type t) { 
            __xlWorkbookManager__AddinModuleBase.OBDELIXUnregister(t); 
        }

        /// <summary>
        ///   Required by the Add-in Express add-in module
        /// </summary>
        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        ///   Returns a typed reference to the add-in module instance created by the host application
        /// </summary>
        public static new ObroVik.AddIns.xlWorkbookManager.AddinModule CurrentInstance
        {
            // Yields null when the base module's current instance is not of this type.
            get { return __xlWorkbookManager__AddinModuleBase.CurrentInstance as AddinModule; }
        }


        /// <summary>
        ///   Returns a typed reference to the host application object
        /// </summary>
        public Microsoft.Office.Interop.Excel._Application ExcelApp
        {
            // Yields null when the host object does not implement the Excel application interface.
            get { return this.HostApplication as Microsoft.Office.Interop.Excel._Application; }
        }

        public ObroVik.MSO.OBDELIXExcelAppEvents GetEvents()
        {
            return excelEvents;
        }

        public ObroVik.MSO.OBDELIXAddinModule Instance
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Called only from the constructor on old hosts; the manager fills both the main toolbar
        /// and the popup placed on the worksheet menu bar.
        /// </summary>
        private void CreateCommandBar()
        {
            if (manager != null)
            {
                manager.GetCommandBar(obdelixCommandBar1);
                manager.GetCommandBarPopup(this.obdelixCommandBarPopup1);
            }
        }

        private void CreateRibbon()
        {
            if (manager != null)
            {
                manager.GetRibbonTab(obdelixRibbonTab1);
            }
        }

        /// <summary>
        /// Fills the ribbon tab each time the host is about to create a ribbon; the ribbon id is
        /// not used.
        /// </summary>
        private void AddinModule_OnRibbonBeforeCreate(object sender, string ribbonId)
        {
            CreateRibbon();
        }

        #region INetworkUpdate

        string INetworkUpdate.CheckForMSIUpdates(IWebProxy proxy)
        {
            return base.CheckForMSIUpdates(proxy);
        }

        void INetworkUpdate.LaunchMSIUpdates(IWebProxy proxy, string updateUrl)
        {
            // The interface takes the proxy first, but the base method takes the URL first, so the
            // arguments are swapped here.
            base.LaunchMSIUpdates(updateUrl, proxy);
        }

        string INetworkUpdate.VersionInfoFilePath()
        {
            // Returns a fixed address for the version-info file.
            return "https://updates.example/autoupdate/xl-workbook-manager/version_info.xml";
        }

        bool INetworkUpdate.CheckForUpdatesAtStartup
        {
            get
            {
                // Stored for each user under the Settings subkey; it reads as true when never set.
                return manager.Reg.CheckForUpdatesAtStartup;
            }
            set
            {
                manager.Reg.CheckForUpdatesAtStartup = value;
            }
        }

        bool INetworkUpdate.UpdateWhenOkClicked
        {
            get
            {
                // Read-only through the interface; it reads as false when never set.
                return manager.Reg.UpdateWhenOkClicked;
            }
        }

        string INetworkUpdate.ProductName
        {
            get
            {
                return ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductName;
            }
        }

        bool INetworkUpdate.CheckOnlyRelease
        {
            get
            {
                // Reads as true when never set.
                return manager.Reg.CheckOnlyRelease;
            }
        }

        void INetworkUpdate.CloseHost()
        {
            ;
        }

        System.Globalization.CultureInfo INetworkUpdate.Culture
        {
            get
            {
                // Builds a new English (US) culture on each read, whatever language the UI
                // resources use.
                return new CultureInfo("en-Us");
            }
        }

        string INetworkUpdate.CurrentVersion
        {
            get
            {
                // Reads the version from the add-in's own assembly; ToString prints only the
                // components the version defines.
                System.Version version = ObroVik.AddIns.Templates.Updater.getVersion(GetType().Assembly);
                return version.ToString();
            }
        }

        Downloader_IxneNexProduct INetworkUpdate.ProductCode
        {
            get { return Downloader_IxneNexProduct.UnspecifiedProductVersion; }
        }

        string INetworkUpdate.VersionAdditionalInfoFilePath()
        {
            // An empty string here means no additional info file is given.
            return string.Empty;
        }

        #endregion

        private void AddinModule_AddinStartupComplete(object sender, System.EventArgs e)
        {
            var app = this.ExcelApp;
            object userControl = app.UserControl;
        }
    }
}
