/*
 * Wraps a COM object of type ObdelixThreadLib.ObdelixThreadClass that is created in the
 * constructor and released in Dispose, and exposes three of its values with fallbacks for when
 * creation failed. GenerateSupportMail builds a mailto link from the add-in version, the Excel
 * build, the Excel language settings and the OS and user locale. The About and trial dialogs get
 * this link inside a RegistratorInfo, along with web addresses, a version or identifier string,
 * the help file name and the COM object itself. Dispose should therefore come after the last
 * dialog call.
 */
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using ObroVik.XL;
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Globalization;
using ObroVik.Addins.Common.Windows;
using ObroVik.AddIns.Common.XL;
using DevExpress.XtraEditors;

namespace ObroVik.Addins.xlWorkbookManager
{
    internal class ObdelixThreadInfo : IDisposable
    {
        /// <summary>
        /// Stays null when construction threw, and every property below checks for that before
        /// touching it.
        /// </summary>
        ObdelixThreadLib.ObdelixThreadClass appObject = null;
        internal ObdelixThreadLib.ObdelixThreadClass AppObject { get { return this.appObject; } }
        /// <summary>
        /// Forwards Property4, or false with no COM object; GenerateSupportMail uses it to pick the
        /// registration suffix.
        /// </summary>
        internal bool ActivatedVersion { get { return this.appObject == null ? false : this.appObject.Property4; } }
        internal bool RegisteredVersion { get { return this.appObject == null ? false : this.appObject.Property3; } }
        /// <summary>
        /// Forwards Property7, falling back to 0 rather than throwing when the object is missing.
        /// </summary>
        internal int TrialDays { get { return this.appObject == null ? 0 : this.appObject.Property7; } }
        internal ObdelixThreadInfo()
        {
            // Any exception from COM activation is caught here, so creating this wrapper never
            // throws for that reason.
            try
            {
                this.appObject = new ObdelixThreadLib.ObdelixThreadClass();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(Consts.msgObdelixThreadError,
                      "Workbook Manager for Microsoft Excel",
                      System.Windows.Forms.MessageBoxButtons.OK,
                      System.Windows.Forms.MessageBoxIcon.Error);
                // Leaves the object null so the properties return their fallbacks and Method1 is
                // skipped.
                this.appObject = null;
            }
            if (this.appObject != null)
                this.appObject.Method1("Add-in Express\\Excel Add-ins Collection", "EACL2");
        }
        void IDisposable.Dispose()
        {
            if (this.appObject != null)
            {
                // Method3 is called while the reference is still live, before the runtime wrapper
                // is released.
                this.appObject.Method3();
                // After this the field still points at a released wrapper, so no member should be
                // used once the instance is disposed.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.appObject);
            }
        }
        internal string GenerateSupportMail(string ProductFullName, bool firstStartCl)
        {
            string mailString = string.Empty;
            Assembly _assembly = Assembly.GetExecutingAssembly();
            string ver = _assembly.GetName().Version.ToString();
            // Read once so the subject and the body carry the same suffix.
            bool activatedVersion = this.ActivatedVersion;
            string mailTemplate = @"mailto:{0}?subject={1}&body={2}";
            string mailTo = "support@fabrikam.example";
            string mailSubject = Uri.EscapeUriString(string.Format("{0} version {1}/{2}", ProductFullName, firstStartCl ? "12.2.0" : ver + Consts.RegSuffixes[activatedVersion ? 1 : 0] + "C", obdelixExcelUtils.Application.ProductVersion));
            string mailBodyTemplate = "{0} ({1})\n{2}{3} ({4}) {5}, {6}Locale - {7}\n{8}, User locale - {9}";
            // The body adds "MUI Pack " only when Excel's install language ID differs from its UI
            // language ID. The escaping also encodes the \n separators as %0A, so the mail client
            // shows line breaks.
            string mailBody = Uri.EscapeUriString(
                        string.Format(mailBodyTemplate,
                            ProductFullName,
                            firstStartCl ? "12.2.0" : ver + Consts.RegSuffixes[activatedVersion ? 1 : 0] + "C",
                            obdelixExcelUtils.Application.ProductName,
                            obdelixExcelUtils.Application.Is64bit ? " 64-bit" : string.Empty,
                            obdelixExcelUtils.Application.ProductVersion,
                            obdelixExcelUtils.Application.ProductServicePack,
                            ((obdelixExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDInstall) == obdelixExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDUI)) ? string.Empty : "MUI Pack "),
                            obdelixExcelUtils.Application.excelCulture.EnglishName,
                            Environment.OSVersion.VersionString,
                            new CultureInfo(obdelixWindows.GetUserDefaultLCID()).EnglishName
                        )
                    );
            // Subject and body are already escaped, so they are inserted as they are.
            mailString = string.Format(mailTemplate, mailTo, mailSubject, mailBody);
            return mailString;
        }
        internal DialogResult ShowAboutForm(bool firstStartCl)
        {
            // firstStartCl picks between the collection-wide title and the Workbook Manager title;
            // the same flag also swaps the version for the fixed string.
            string ProductFullName = ("Fabrikam Excel Collection".Length > 0) ?
                    (firstStartCl ? "Fabrikam.example Add-ins Collection for Microsoft Excel" : "Workbook Manager for Microsoft Excel (Fabrikam.example Excel Collection)") :
                    "Fabrikam Workbook Manager for Microsoft Excel";

            Assembly _assembly = Assembly.GetExecutingAssembly();
            string ver = _assembly.GetName().Version.ToString();

            // The support link is built from the same product name and flag, so the dialog title
            // and the mail subject agree.
            ObroVik.AddIns.Templates.RegistratorInfo regInfo = new ObroVik.AddIns.Templates.RegistratorInfo(
                ProductFullName,
                this.GenerateSupportMail(ProductFullName, firstStartCl),
                "http://www.fabrikam.example/excel-addins-collection/index.php",
                "http://www.fabrikam.example/purchase/index.php?r1=purchase&r2=excel-collection&r3=about",
                firstStartCl ? "12.2.0" : ver,
                Consts.HelpFilename,
                this.appObject
            );
            ObroVik.AddIns.Templates.aboutForm aboutForm = new ObroVik.AddIns.Templates.aboutForm(regInfo);
            // ShowDialog blocks until the user closes the form; the form is then disposed, and its
            // result is returned.
            DialogResult _result = aboutForm.ShowDialog();
            aboutForm.Dispose();
            aboutForm = null;
            return _result;
        }
        /// <summary>
        /// Centers the About form over the given control and always uses the real assembly version,
        /// as GenerateSupportMail is called with firstStartCl false.
        /// </summary>
        internal DialogResult ShowAboutForm(Control centerInControl)
        {
            string ProductFullName = "Fabrikam Excel Collection".Length > 0 ?
                "Workbook Manager for Microsoft Excel (Fabrikam Excel Collection)" :
                "Workbook Manager for Microsoft Excel";

            Assembly _assembly = Assembly.GetExecutingAssembly();
            string ver = _assembly.GetName().Version.ToString();

            Path.Combine(obdelixUtils.GetAppDirectory(), Path.GetFileName("Help.chm"));

            ObroVik.AddIns.Templates.RegistratorInfo regInfo = new ObroVik.AddIns.Templates.RegistratorInfo(
                ProductFullName,
                this.GenerateSupportMail(ProductFullName, false),
                "http://www.fabrikam.example/excel-addins-collection/index.php",
                "http://www.fabrikam.example/purchase/index.php?r1=purchase&r2=excel-collection&r3=about",
                ver,
                Consts.HelpFilename,
                this.appObject
            );
            ObroVik.AddIns.Templates.aboutForm aboutForm = new ObroVik.AddIns.Templates.aboutForm(regInfo, centerInControl);
            DialogResult _result = aboutForm.ShowDialog();
            aboutForm.Dispose();
            aboutForm = null;
            return _result;
        }
        internal DialogResult ShowTrialForm()
        {
            string ProductFullName = "Fabrikam Excel Collection".Length > 0 ?
                            "Workbook Manager for Microsoft Excel (Fabrikam Excel Collection)" :
                            "Fabrikam Workbook Manager for Microsoft Excel";
            // Passes a fixed GUID string in the slot where the About forms pass a version.
            ObroVik.AddIns.Templates.RegistratorInfo regInfo = new ObroVik.AddIns.Templates.RegistratorInfo(
                ProductFullName,
                this.GenerateSupportMail(ProductFullName, false),
                "http://www.fabrikam.example/excel-addins-collection/index.php",
                "http://www.fabrikam.example/purchase/index.php?r1=purchase&r2=excel-collection&r3=about",
                "{AA3C0565-C5BC-4643-8108-B0AD44C39298}",
                Consts.HelpFilename,
                this.appObject
            );
            // Modal like the About forms, and disposed as soon as it closes.
            ObroVik.AddIns.Templates.trialForm trialForm = new ObroVik.AddIns.Templates.trialForm(regInfo);
            DialogResult _result = trialForm.ShowDialog();
            trialForm.Dispose();
            trialForm = null;
            return _result;

        }
    }
}
