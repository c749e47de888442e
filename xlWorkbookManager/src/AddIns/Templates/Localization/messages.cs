/*
 * Exposes localized template texts, each property reading the resource whose key is its own name.
 * The ResourceManager is created on first use and kept in a static field. Culture is passed to
 * every lookup, so setting it once switches the language of every property read after that.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace ObroVik.AddIns.Templates.Localization
{
    /// <summary>The templates' texts, from messages.resx.</summary>
    public static class messages
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            // Created on first access and reused after that. The base name and this assembly must
            // match the embedded resource, or lookups throw MissingManifestResourceException.
            get { return resourceMan ?? (resourceMan = new ResourceManager("ObroVik.AddIns.Templates.Localization.messages", typeof(messages).Assembly)); }
        }

        /// <summary>
        /// When this is null, the default, lookups use the current UI culture of the calling
        /// thread.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so NotSupportVersionFormat
        /// reads the key NotSupportVersionFormat, and renaming a property changes the key it reads.
        /// A key missing from the resources gives null.
        /// </summary>
        private static string Get([CallerMemberName] string name = null)
        {
            return ResourceManager.GetString(name, Culture);
        }

        /// <summary>
        /// Each property looks its text up again on every read, so a change of Culture shows at the
        /// next read.
        /// </summary>
        public static string NotSupportVersionFormat { get { return Get(); } }
        public static string ProtectedSheet { get { return Get(); } }
        public static string ProtectedSheetExcel2000 { get { return Get(); } }
        public static string ThreadError { get { return Get(); } }
        public static string UserControlRequired { get { return Get(); } }
        public static string ExcelVersionExpected { get { return Get(); } }
        public static string ActiveWorkbookRequired { get { return Get(); } }
        public static string WorksheetRequired { get { return Get(); } }
        public static string SpecialOfferCaption { get { return Get(); } }
        public static string SpecialOffer { get { return Get(); } }
        public static string AboutCaptionFormat { get { return Get(); } }
        public static string TrialCaptionFormat { get { return Get(); } }
        public static string VersionFormat { get { return Get(); } }
        public static string ProductCodeFormat { get { return Get(); } }
        public static string LicenceRegistered { get { return Get(); } }
        public static string LicenceActivated { get { return Get(); } }
        public static string LicenceTrialFormat { get { return Get(); } }
        public static string LicenceExpired { get { return Get(); } }
        public static string LicenceKey { get { return Get(); } }
        public static string KeyRefused { get { return Get(); } }
        public static string Register { get { return Get(); } }
        public static string ContinueTrial { get { return Get(); } }
        public static string Close { get { return Get(); } }
        public static string OK { get { return Get(); } }
        public static string HomePage { get { return Get(); } }
        public static string BuyNow { get { return Get(); } }
        public static string Support { get { return Get(); } }
        public static string Help { get { return Get(); } }
        public static string About { get { return Get(); } }
        public static string Activate { get { return Get(); } }
    }
}
