/*
 * Checks whether the product is already in the farm, sets the ok or warning text, and sets the
 * shared SolutionInstalled flag to match. It runs only when IsWSSInstalled holds.
 */
using System.Collections.Generic;
using ElriFen.SharePointInstaller.Model;
using ElriFen.SharePointInstaller.Resources;

namespace ElriFen.SharePointInstaller.SystemCkeck
{
    public class SolutionCheck : CheckBase
    {
        internal SolutionCheck()
            : base("SolutionCheck")
        {
        }

        protected override SystemCheckResult DoExecute()
        {
            SystemCheckResult result = SystemCheckResult.Success;

            // Having no configurations at all is fatal, not a warning.
            if (ConfigManager.AllConfigs.Count == 0)
            {
                throw new InstallException(CommonUIStrings.installExceptionConfigurationNoConfig);
            }
            if (ConfigManager.IsProductInstalled)
            {
                bool bFoundDependencyProblem = false;
                List<string> solutionStrings = new List<string>();


                // Every configuration whose installed version is below its CompatibleVersion is
                // collected by product name; two such failures give a warning that lists "A,B".
                foreach (InstallConfig ic in ConfigManager.AllConfigs)
                {
                    if (!ic.Solution.IsCompatible())
                    {
                        bFoundDependencyProblem = true;
                        solutionStrings.Add(ic.ProductName);
                    }
                } 

                if (bFoundDependencyProblem)
                {
                    result = SystemCheckResult.Warning;
                    // Both branches use the installed message as the ok text; only the warning
                    // text differs.
                    OkText = InstallConfiguration.FormatString(CommonUIStrings.solutionCheckOkTextInstalled, false, null);
                    WarningText = string.Format(CommonUIStrings.solutionCheckIncompatibleText, string.Join(",", solutionStrings.ToArray()));

                }else
                    OkText = InstallConfiguration.FormatString(CommonUIStrings.solutionCheckOkTextInstalled, false, null);


                InstallConfiguration.SolutionInstalled = true;
            }
            // We should deal with obsoleted solution
            else if(InstallConfiguration.ObsoletedSolutionInstalled)
            {
                // An installed obsoleted solution is also reported as installed, but without the
                // compatibility scan.
                OkText = InstallConfiguration.FormatString(CommonUIStrings.solutionCheckOkTextInstalled, false, null);
                InstallConfiguration.SolutionInstalled = true;
            }
            else
            {
                // The flag is cleared explicitly, so it never keeps a true value from an earlier
                // execution.
                OkText = InstallConfiguration.FormatString(CommonUIStrings.solutionCheckOkTextNotInstalled, false, null);
                InstallConfiguration.SolutionInstalled = false;
            }
             
            return result;
        }

        protected override bool CanRun
        {
            get { return IsWSSInstalled; }
        }
    }
}
