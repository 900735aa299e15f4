/*
 * Retracts the solution that the install config names, either from each web application the farm
 * lists it as deployed to or globally. Retract is static so that the deployment command's rollback
 * runs the same logic. Execute always returns true, so the step completes on its first try.
 */
namespace ElriFen.SharePointInstaller
{
    using System;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Retracts the solution from where it is deployed; nothing when it is not deployed.
    /// </summary>
    internal class CreateRetractionJobCommand : Command
    {
        internal CreateRetractionJobCommand(InstallProcessControl parent, Model.InstallConfig installConfig)
            : base(parent, installConfig)
        {
        }

        internal override string Description
        {
            get { return Resources.CommonUIStrings.createRetractionJobCommand; }
        }

        protected internal override bool Execute()
        {
            Retract(installConfig);
            return true;
        }

        internal static void Retract(Model.InstallConfig installConfig)
        {
            SPSolution solution = SPFarm.Local.Solutions[installConfig.Solution.Id];
            // A solution that is missing or not deployed leaves nothing to retract, so this
            // returns quietly instead of failing.
            if (solution == null || !solution.Deployed)
            {
                return;
            }
            if (solution.ContainsWebApplicationResource && solution.DeployedWebApplications.Count > 0)
            {
                // The farm's own list of deployed web applications is passed back, so the
                // retraction covers every web application the solution reached, not only those
                // chosen in this run.
                solution.Retract(DateTime.Now, solution.DeployedWebApplications);
            }
            else
            {
                solution.Retract(DateTime.Now);
            }
        }
    }
}
