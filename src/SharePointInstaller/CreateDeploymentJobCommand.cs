/*
 * Schedules a deployment job for the solution that the install config names. It passes the chosen
 * web applications only when the solution has web-application resources and the list is non-empty.
 * Rollback reuses the retraction command's static helper, so undoing a deployment retracts the
 * solution from wherever the farm reports it is deployed.
 */
namespace ElriFen.SharePointInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Deploys the solution to the given web applications, or globally when it has no web
    /// application resources or no web application is given.
    /// </summary>
    internal class CreateDeploymentJobCommand : Command
    {
        /// <summary>
        /// Targets from the options page. They may be null or empty, and in either case Execute
        /// uses the global overload.
        /// </summary>
        private readonly IList<SPWebApplication> applications;

        internal CreateDeploymentJobCommand(InstallProcessControl parent, Model.InstallConfig installConfig, IList<SPWebApplication> applications)
            : base(parent, installConfig)
        {
            this.applications = applications;
        }

        internal override string Description
        {
            get { return Resources.CommonUIStrings.createDeploymentJobCommand; }
        }

        protected internal override bool Execute()
        {
            SPSolution solution = SPFarm.Local.Solutions[installConfig.Solution.Id];
            // The solution is looked up by its Id each time the step runs, so Execute works
            // against the farm's current solution store.
            if (solution.ContainsWebApplicationResource && applications != null && applications.Count > 0)
            {
                // The list is copied into a Collection because this Deploy overload takes one.
                // DateTime.Now makes the job due at once.
                solution.Deploy(DateTime.Now, true, new Collection<SPWebApplication>(applications), true);
            }
            else
            {
                solution.Deploy(DateTime.Now, true, true);
            }
            return true;
        }

        protected internal override bool Rollback()
        {
            // Rollback always reports true; an exception thrown by Retract reaches the caller's
            // rollback loop instead.
            CreateRetractionJobCommand.Retract(installConfig);
            return true;
        }
    }
}
