/*
 * Answers which SharePoint products are installed by reading keys under HKLM on every access, with
 * nothing cached. Foundation versions are detected by the SharePoint value of a Web Server
 * Extensions key, and server products by a BuildVersion value under Office Server. ProductVersion
 * ORs in a flag for each product found. The service-name properties pick one name for the 12.0
 * generation and another for later ones.
 */
using System;
using Microsoft.Win32;

namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// The SharePoint products installed on this server, read from the registry on every call.
    /// </summary>
    public static class SharePointEnvironment
    {
        private static bool IsFoundationInstalled(string version)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\" + version))
            {
                // Comparing from the literal means a missing value, which is null, gives false,
                // and so does a value that is not a string.
                return key != null && "Installed".Equals(key.GetValue("SharePoint"));
            }
        }

        private static string GetServerBuildVersion(string version)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office Server\" + version))
            {
                // The as cast turns a value that is not a string into null, which callers treat as
                // not installed.
                return key == null ? null : key.GetValue("BuildVersion") as string;
            }
        }

        /// <summary>
        /// 2016 and 2019 share the version 16.0; 2019 has a build number of 10000 or more.
        /// </summary>
        private static bool IsServer16Installed(bool is2019)
        {
            string buildVersion = GetServerBuildVersion("16.0");
            // For example, a BuildVersion of "16.0.4000.1000" has Build 4000 and counts as 2016. A
            // build of 10000 or more counts as 2019. A malformed string makes the Version
            // constructor throw.
            return buildVersion != null && (new Version(buildVersion).Build >= 10000) == is2019;
        }

        public static bool IsWSS3Installed { get { return IsFoundationInstalled("12.0"); } }
        public static bool IsWSS4Installed { get { return IsFoundationInstalled("14.0"); } }
        public static bool IsWSS5Installed { get { return IsFoundationInstalled("15.0"); } }
        public static bool IsMOSS2007Installed { get { return GetServerBuildVersion("12.0") != null; } }
        public static bool IsMOSS2010Installed { get { return GetServerBuildVersion("14.0") != null; } }
        public static bool IsMOSS2013Installed { get { return GetServerBuildVersion("15.0") != null; } }
        public static bool IsMOSS2016Installed { get { return IsServer16Installed(false); } }
        public static bool IsMOSS2019Installed { get { return IsServer16Installed(true); } }

        public static SharePointVersion ProductVersion
        {
            get
            {
                // Starts from Unknown and adds one flag per product found, so several flags can be
                // set together.
                SharePointVersion version = SharePointVersion.Unknown;
                if (IsWSS3Installed) version |= SharePointVersion.WSS3;
                if (IsMOSS2007Installed) version |= SharePointVersion.MOSS2007;
                if (IsWSS4Installed) version |= SharePointVersion.WSS4;
                if (IsMOSS2010Installed) version |= SharePointVersion.MOSS2010;
                if (IsWSS5Installed) version |= SharePointVersion.WSS5;
                if (IsMOSS2013Installed) version |= SharePointVersion.MOSS2013;
                if (IsMOSS2016Installed) version |= SharePointVersion.MOSS2016;
                if (IsMOSS2019Installed) version |= SharePointVersion.MOSS2019;
                return version;
            }
        }

        public static string AdministrationServiceName
        {
            // Any product of the 12.0 generation selects the older name, even if a later version
            // is present as well.
            get { return IsWSS3Installed || IsMOSS2007Installed ? "SPAdmin" : "SPAdminV4"; }
        }

        public static string TimerServiceName
        {
            get { return IsWSS3Installed || IsMOSS2007Installed ? "SPTimerV3" : "SPTimerV4"; }
        }
    }
}
