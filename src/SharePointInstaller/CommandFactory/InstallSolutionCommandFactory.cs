/*
 * Builds the install sequence for one solution. The solution is added to the farm, deployed to the
 * chosen web applications, and the deployment job is awaited. Features are then activated if the
 * options ask for it, and the version is recorded. The same application list feeds both deployment
 * and feature activation.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace ElriFen.SharePointInstaller.CommandFactory
{
    public class InstallSolutionCommandFactory : ICommandFactory
    {
        private Model.InstallConfig installConfig;
        private InstallOptions installOptions;

        public InstallSolutionCommandFactory(Model.InstallConfig installConfig, InstallOptions installOptions)
        {
            this.installConfig = installConfig;
            this.installOptions = installOptions;
        }
        #region ICommandFactory Members

        public CommandList CreateCommands(InstallProcessControl parent)
        {
            IList<SPWebApplication> applications = null;

            // A required component is deployed to every web application, and any targets the user
            // picked are ignored.
            if (installConfig.Solution.RequiredComponent)
            {
                applications = installOptions.AllWebApplications;
            }
            else if (installOptions.WebApplicationTargets.Count == 0)
            {
                // When no targets were chosen, this falls back to the applications that
                // ConfigManager reports as already deployed.
                applications = ConfigManager.GetAllDeployedApplications();
            }
            else
	        {
                applications = installOptions.WebApplicationTargets;
	        }

            CommandList commands = new CommandList();
            commands.Add(new AddSolutionCommand(parent, installConfig));
            commands.Add(new CreateDeploymentJobCommand(parent, installConfig, applications));
            // Feature activation and version registration come after this wait, so they run only
            // once the deployment job has finished.
            commands.Add(new WaitForJobCompletionCommand(parent, installConfig, Resources.CommonUIStrings.waitForSolutionDeployment));

            if (installOptions.ActivateFeaturesAutomatically)
            {
                commands.Add(new ActivateFeaturesCommand(parent, applications, installConfig.Solution.Features, installConfig));
            }

            commands.Add(new RegisterVersionNumberCommand(parent, installConfig));
            return commands;
        }
        #endregion
    }
}
