using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// What the user chose on the options page.
    /// </summary>
    public class InstallOptions
    {
        public IList<SPWebApplication> AllWebApplications { get; set; }
        public IList<SPWebApplication> WebApplicationTargets { get; set; }
        public bool ActivateFeaturesAutomatically { get; set; }
    }
}
