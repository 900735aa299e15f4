/*
 * Produces the solution title shown to the user. Unless the configuration is a package, the
 * version of the solution file that matches the installed SharePoint edition is appended.
 */
namespace ElriFen.SharePointInstaller.Solution
{
    internal static class SolutionTitleProvider
    {
        public static string GetSolutionTitle(bool dealAndChar)
        {
            string solutionTitle = string.Empty;
            string configuredTitle;
            // Doubled ampersands collapse into one, so "A && B" becomes "A & B"; the other path
            // leaves the text unchanged.
            if (dealAndChar)
            {
                configuredTitle = InstallConfiguration.FormatString("{SolutionTitle}").Replace("&&", "&");
            }
            else
                configuredTitle = InstallConfiguration.FormatString("{SolutionTitle}");
            
            if (InstallConfiguration.IsPackage)
            {
                solutionTitle = configuredTitle;
            }
            else
            {
                foreach (var info in ConfigManager.ProductConfig.Solution.SolutionFiles)
                {
                    if (SharePointEnvironment.IsMOSS2019Installed && (info.FileName.IndexOf("19.") != -1))
                    {
                        solutionTitle = string.Format("{0} {1}", configuredTitle, info.Version);
                        break;
                    }
                    if ((SharePointEnvironment.IsMOSS2016Installed) && (info.FileName.IndexOf("16.") != -1))
                    {
                        solutionTitle = string.Format("{0} {1}", configuredTitle, info.Version);
                        break;
                    }
                    // The markers "15.", "14." and "12." each match when either of two paired
                    // editions is installed.
                    if (((SharePointEnvironment.IsMOSS2013Installed) || (SharePointEnvironment.IsWSS5Installed)) && (info.FileName.IndexOf("15.") != -1))
                    {
                        solutionTitle = string.Format("{0} {1}", configuredTitle, info.Version);
                        break;
                    }
                    if (((SharePointEnvironment.IsMOSS2010Installed) || (SharePointEnvironment.IsWSS4Installed)) && (info.FileName.IndexOf("14.") != -1))
                    {
                        solutionTitle = string.Format("{0} {1}", configuredTitle, info.Version);
                        break;
                    }
                    if (((SharePointEnvironment.IsMOSS2007Installed) || (SharePointEnvironment.IsWSS3Installed)) && (info.FileName.IndexOf("12.") != -1))
                    {
                        solutionTitle = string.Format("{0} {1}", configuredTitle, info.Version);
                        break;
                    }
                }
            }
            return solutionTitle;
        }
        
        /// <summary>
        /// The default overload collapses doubled ampersands.
        /// </summary>
        public static string GetSolutionTitle()
        {
            return GetSolutionTitle(true);
        }
    }
}
