/*
 * Creates a licensing object by reflection from a configured type, reads its registration,
 * activation and trial status, and feeds it to the About and trial dialogs along with a prefilled
 * support mail link. The constructor creates the object and at once calls Method1 with the product
 * key and prefix. If creation fails, an error box is shown and the object stays null, which the
 * status properties, Method2 and Dispose check before use. Disposal through IDisposable calls
 * Method3 and then releases the COM object, so it belongs after any dialog has closed. Each dialog
 * is modal and is disposed as soon as it returns.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using ObroVik.AddIns.Templates;
using ObroVik.AddIns.Common.XL;
using ObroVik.AddIns.Common.Windows;
using System.Drawing;
using ObroVik.AddIns.xlWorkbookManager;
using System.IO;

namespace ObroVik.AddIns.Common
{
    /// <summary>
    /// Wraps the licensing object of the type the properties name and exposes its status. When
    /// construction fails, every status property reads as not registered, not activated and zero
    /// trial days, so callers need no null checks.
    /// </summary>
    public class ObdelixThreadInfo : IDisposable
    {
        /// <summary>
        /// Kept from construction; it supplies the type to create and the key and prefix handed to
        /// Method1.
        /// </summary>
        internal ObdelixThreadInfoProperties Properties { get; private set; }

        /// <summary>
        /// Null when creation or the cast failed. The AppObject getter and the dialogs receive it
        /// as it is, so they may get null.
        /// </summary>
        private ObdelixWMThread.ObdelixWMThreadClass appObject;
        internal ObdelixWMThread.ObdelixWMThreadClass AppObject
        {
            get { return appObject; }
        }

        internal bool ActivatedVersion
        {
            get { return (appObject != null) && appObject.Property4; }
        }

        internal bool RegisteredVersion
        {
            get { return (appObject != null) && appObject.Property3; }
        }

        internal int TrialDays
        {
            get { return ((appObject != null) ? appObject.Property7 : 0); }
        }

        /// <summary>
        /// Takes its settings from Consts, so the default instance uses the product's configured
        /// type and keys.
        /// </summary>
        internal ObdelixThreadInfo() : this(Consts.GetThreadInfoProperties()) { }

        public ObdelixThreadInfo(ObdelixThreadInfoProperties properties)
        {
            Properties = properties;
            // A throwing constructor, a null type or a type that can't be cast to the expected
            // class all land in the catch below.
            try { appObject = (ObdelixWMThread.ObdelixWMThreadClass)Activator.CreateInstance(properties.ThreadType); }
            catch { MessageBox.Show(Consts.msgObdelixThreadError, "Workbook  Manager for Microsoft  Excel", MessageBoxButtons.OK, MessageBoxIcon.Error); appObject = null; }
            // Method1 runs only on a created object, right after creation and before any status is
            // read through the properties.
            if (appObject != null) { appObject.Method1(properties.ProductProtKey, properties.ProductKeyPrefix); }
        }

        /// <summary>
        /// This is an explicit implementation, so callers reach it through a using block or a cast
        /// to IDisposable. Method3 runs while the COM reference is still held, and only then is the
        /// reference released.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (appObject != null)
            {
                appObject.Method3();
                obdelixUtils.ReleaseComObject(appObject);
            }
        }

       /// <summary>
       /// Builds a mailto link whose subject names the product, the add-in version with its
       /// registration suffix and the Excel version. The body adds the Excel name, bitness, service
       /// pack, a language note, the Excel culture, the OS version and the user locale.
       /// </summary>
       public string GenerateSupportMail(string productFullName = null)
       {
           // A given product name is used as it is. Else an empty add-in name falls back to the
           // plain product name, and otherwise the text reads as the enterprise name followed by
           // the add-in name in parentheses.
           string sMsgPartProduct = productFullName ?? (((Consts.ProductAddinName.Length > 0)) ? Consts.ProductEneteprisenName + " (" + Consts.ProductAddinName + ")" : Consts.ProductName);
           string sMail = String.Empty;

           Assembly curAssm = Assembly.GetExecutingAssembly();
           string strVer = curAssm.GetName().Version.ToString();

           // Read once, so the subject and the body pick the same entry from RegSuffixes, which is
           // indexed by this flag. "MUI Pack " is added only when Excel's install language ID
           // differs from its UI language ID.
           bool bActVersion = ActivatedVersion;

           // The subject and body are escaped separately, '&' and '?' included, so they can't
           // split the mailto query.
           sMail = string.Format("mailto:{0}?subject={1}&body={2}",
               Consts.ProductSupportMail,
               Uri.EscapeDataString(string.Format("{0} version {1}/{2}", sMsgPartProduct, strVer + Consts.RegSuffixes[bActVersion], obdelixExcelUtils.Application.ProductVersion)),
               Uri.EscapeDataString(string.Format("{0} ({1})\n{2}{3} ({4}) {5}, {6}Locale - {7}\n{8}, User locale - {9}",
                   sMsgPartProduct,
                   strVer + Consts.RegSuffixes[bActVersion],
                   obdelixExcelUtils.Application.ProductName,
                   obdelixExcelUtils.Application.Is64bit ? " 64-bit" : string.Empty,
                   obdelixExcelUtils.Application.ProductVersion,
                   obdelixExcelUtils.Application.ProductServicePack,
                   (obdelixExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDInstall) != obdelixExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI)) ? "MUI Pack " : string.Empty,
                   obdelixExcelUtils.Application.excelCulture.EnglishName,
                   Environment.OSVersion.VersionString,
                   new System.Globalization.CultureInfo(WinAPI.GetUserDefaultLCID()).EnglishName
               ))
           );
           return sMail;
       }

        /// <summary>
        /// Each overload builds the same RegistratorInfo, passing the assembly version and the
        /// licensing object for the form to use. They differ only in how the form is constructed
        /// and placed.
        /// </summary>
        internal DialogResult ShowAboutForm()
        {
            Assembly curAssm = Assembly.GetExecutingAssembly();
            string strVer = curAssm.GetName().Version.ToString();

            RegistratorInfo rInfo = new RegistratorInfo("IxneNex.com Workbook  Manager for Microsoft  Excel", GenerateSupportMail(), "http://www.ixnenex.example/excel-worksheets-manager-addins/index.php?r1=visitsite&r2=explorer&r3=about", "http://www.ixnenex.example/purchase/index.php?r1=purchase&r2=explorer&r3=about", strVer, Consts.HelpFilename, appObject, null);
            aboutForm frmAbout = new aboutForm(rInfo);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // once its result is taken.
            DialogResult res = frmAbout.ShowDialog();
            if (frmAbout != null)
            {
                frmAbout.Dispose();
                frmAbout = null;
            }
            return res;
        }

        /// <summary>
        /// Same as the plain overload, except that the form is given a control to center in.
        /// </summary>
        internal DialogResult ShowAboutForm(Control centerInControl)
        {
            Assembly curAssm = Assembly.GetExecutingAssembly();
            string strVer = curAssm.GetName().Version.ToString();

            string helpPath = Path.Combine(Consts.ProductDirectory, Path.GetFileName("Help.chm"));

            RegistratorInfo rInfo = new RegistratorInfo("IxneNex.com Workbook  Manager for Microsoft  Excel", GenerateSupportMail(), "http://www.ixnenex.example/excel-worksheets-manager-addins/index.php?r1=visitsite&r2=explorer&r3=about", "http://www.ixnenex.example/purchase/index.php?r1=purchase&r2=explorer&r3=about", strVer, Consts.HelpFilename, appObject, null);
            aboutForm frmAbout = new aboutForm(rInfo, centerInControl);
            DialogResult res = frmAbout.ShowDialog();
            if (frmAbout != null)
            {
                frmAbout.Dispose();
                frmAbout = null;
            }
            return res;
        }

        /// <summary>
        /// Same again, but the form is given a rectangle of the Excel window to center in.
        /// </summary>
        internal DialogResult ShowAboutForm(Rectangle centerInExcelWindow)
        {
            Assembly curAssm = Assembly.GetExecutingAssembly();
            string strVer = curAssm.GetName().Version.ToString();

            RegistratorInfo rInfo = new RegistratorInfo("IxneNex.com Workbook  Manager for Microsoft  Excel", GenerateSupportMail(), "http://www.ixnenex.example/excel-worksheets-manager-addins/index.php?r1=visitsite&r2=explorer&r3=about", "http://www.ixnenex.example/purchase/index.php?r1=purchase&r2=explorer&r3=about", strVer, Consts.HelpFilename, appObject, null);
            aboutForm frmAbout = new aboutForm(rInfo, centerInExcelWindow);
            DialogResult res = frmAbout.ShowDialog();
            if (frmAbout != null)
            {
                frmAbout.Dispose();
                frmAbout = null;
            }
            return res;
        }

        /// <summary>
        /// The office2013 flag goes to the form's constructor. TopMost is set before ShowDialog so
        /// that it applies when the form opens.
        /// </summary>
        public DialogResult ShowAboutForm(bool topMost, bool office2013 = false)
        {
            Assembly curAssm = Assembly.GetExecutingAssembly();
            string strVer = curAssm.GetName().Version.ToString();

            RegistratorInfo rInfo = new RegistratorInfo("IxneNex.com Workbook  Manager for Microsoft  Excel", GenerateSupportMail(), "http://www.ixnenex.example/excel-worksheets-manager-addins/index.php?r1=visitsite&r2=explorer&r3=about", "http://www.ixnenex.example/purchase/index.php?r1=purchase&r2=explorer&r3=about", strVer, Consts.HelpFilename, appObject, null);
            aboutForm frmAbout = new aboutForm(rInfo, office2013);
            frmAbout.TopMost = topMost;
            DialogResult res = frmAbout.ShowDialog();
            if (frmAbout != null)
            {
                frmAbout.Dispose();
                frmAbout = null;
            }
            return res;
        }

        /// <summary>Activates the product through the licensing object; false when it refuses.</summary>
        public bool Method2(string productName, string helpFile, string hostName)
        {
            // Short-circuits to false when there is no licensing object, so a failed construction
            // never reports activation.
            return appObject != null && appObject.Method2(productName, helpFile, hostName);
        }

        /// <summary>
        /// Unlike the About dialogs, this passes the uninstall code where they pass the version
        /// string.
        /// </summary>
        internal DialogResult ShowTrialForm()
        {
            RegistratorInfo rInfo = new RegistratorInfo("IxneNex.com Workbook  Manager for Microsoft  Excel", GenerateSupportMail(), "http://www.ixnenex.example/excel-worksheets-manager-addins/index.php?r1=visitsite&r2=explorer&r3=about", "http://www.ixnenex.example/purchase/index.php?r1=purchase&r2=explorer&r3=about", Consts.ProductUninstallCode, Consts.HelpFilename, appObject, null);
            trialForm frmTrial = new trialForm(rInfo);
            // The trial form is disposed after it closes, as the About forms are.
            DialogResult res = frmTrial.ShowDialog();
            if (frmTrial != null)
            {
                frmTrial.Dispose();
                frmTrial = null;
            }
            return res;
        }
    }
}
