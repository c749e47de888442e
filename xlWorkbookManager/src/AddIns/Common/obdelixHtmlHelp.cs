using System;
using System.Diagnostics;

namespace ObroVik.AddIns.Common
{
    public static class obdelixHtmlHelp
    {
        /// <summary>Opens a help file or page with the program the system has for it.</summary>
        public static void ShowHelp(string help)
        {
            Process.Start(help);
        }

        /// <summary>Opens the online help; a host version (such as "2016") goes to the page as its "version" value.</summary>
        public static void ShowHelpWithHostVersion(string helpLink, string hostVersion)
        {
            ShowHelp(HelpUrl(helpLink, hostVersion));
        }

        private static string HelpUrl(string helpLink, string hostVersion)
        {
            if (string.IsNullOrEmpty(hostVersion))
                return helpLink;
            return helpLink + (helpLink.Contains("?") ? "&" : "?") + "version=" + Uri.EscapeDataString(hostVersion);
        }
    }
}
