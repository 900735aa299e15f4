/*
 * Builds the repair sequence: retract and remove the solution, then add it again, redeploy it and
 * record the version. Features are not reactivated. The redeployment targets are where the
 * solution is deployed now; if that is unknown or empty, the user's selected targets are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Administration;

namespace ElriFen.SharePointInstaller.CommandFactory
{
    public class RepairSolutionCommandFactory : ICommandFactory
    {
        private Model.InstallConfig installConfig;
        private InstallOptions installOptions;

        public RepairSolutionCommandFactory(Model.InstallConfig installConfig, InstallOptions installOptions)
        {
            this.installConfig = installConfig;
            this.installOptions = installOptions;
        }

        #region ICommandFactory Members

        public CommandList CreateCommands(InstallProcessControl parent)
        {
            IList<SPWebApplication> deployedApps = GetDeployedApplications(installConfig.Solution.Id);
            // Null means the solution has no web-application resources, and an empty list means it
            // is deployed nowhere. In either case the user's selected targets are used.
            if (deployedApps == null || deployedApps.Count == 0)
            {
                deployedApps = installOptions.WebApplicationTargets;
            }

            CommandList commands = new CommandList();
            commands.Add(new CreateRetractionJobCommand(parent, installConfig));
            commands.Add(new WaitForJobCompletionCommand(parent, installConfig, Resources.CommonUIStrings.waitForSolutionRetraction));
            commands.Add(new RemoveSolutionCommand(parent, installConfig));

            // Re-adding comes only after removal, and removal comes only after the wait above has
            // blocked until retraction ended.
            commands.Add(new AddSolutionCommand(parent, installConfig));
            commands.Add(new CreateDeploymentJobCommand(parent, installConfig, deployedApps));
            commands.Add(new WaitForJobCompletionCommand(parent, installConfig, Resources.CommonUIStrings.waitForSolutionDeployment));
            
            //No need to reactivate features here
            
            commands.Add(new RegisterVersionNumberCommand(parent, installConfig));

            return commands;
        }

        #endregion

        /// <summary>
        /// Looks up the farm solution by id and returns its deployed web applications, or null when
        /// it has no web-application resource.
        /// </summary>
        private Collection<SPWebApplication> GetDeployedApplications(Guid solutionId)
        {
            SPFarm farm = SPFarm.Local;
            SPSolution solution = farm.Solutions[solutionId];
            if (solution.ContainsWebApplicationResource)
            {
                return solution.DeployedWebApplications;
            }
            return null;
        }
    }
}
