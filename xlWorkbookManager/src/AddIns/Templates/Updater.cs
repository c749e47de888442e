using System;
using System.Globalization;
using System.Net;
using System.Reflection;

namespace ObroVik.AddIns.Templates
{
    /// <summary>The products the update downloader knows.</summary>
    public enum Downloader_IxneNexProduct { UnspecifiedProductVersion }

    /// <summary>What an add-in module tells its updater, and the update steps it carries out.</summary>
    public interface INetworkUpdate
    {
        /// <summary>The address of a newer installer, or empty when there is none.</summary>
        string CheckForMSIUpdates(IWebProxy proxy);
        void LaunchMSIUpdates(IWebProxy proxy, string updateUrl);
        string VersionInfoFilePath();
        string VersionAdditionalInfoFilePath();
        bool CheckForUpdatesAtStartup { get; set; }
        bool UpdateWhenOkClicked { get; }
        bool CheckOnlyRelease { get; }
        string ProductName { get; }
        string CurrentVersion { get; }
        Downloader_IxneNexProduct ProductCode { get; }
        CultureInfo Culture { get; }
        void CloseHost();
    }

    public static class Updater
    {
        public static Version getVersion(Assembly assembly)
        {
            return assembly.GetName().Version;
        }
    }
}
