/*
 * Builds the upgrade sequence for one solution. If the farm copy's name matches the current file
 * name, an upgrade job is created and awaited. Otherwise the solution is retracted, removed,
 * re-added and redeployed to the web applications it was deployed to before. Both paths end by
 * registering the version.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Administration;

namespace ElriFen.SharePointInstaller.CommandFactory
{
    public class UpgradeSolutionCommandFactory : ICommandFactory
    {
        private Model.InstallConfig installConfig;
        private InstallOptions installOptions;

        public UpgradeSolutionCommandFactory(Model.InstallConfig installConfig, InstallOptions installOptions)
        {
            this.installConfig = installConfig;
            this.installOptions = installOptions;
        }

        #region ICommandFactory Members

        public CommandList CreateCommands(InstallProcessControl parent)
        {
            CommandList commands = new CommandList();

            // The file name checked here is the one GetSolutionFileForCurrentEnvironment picks for
            // the current SharePoint version.
            if (!IsSolutionRenamed(installConfig.Solution.Id, installConfig.Solution.GetSolutionFileForCurrentEnvironment().FileName))
            {
                // This is not renamed file
                commands.Add(new CreateUpgradeJobCommand(parent, installConfig));
                commands.Add(new WaitForJobCompletionCommand(parent, installConfig, Resources.CommonUIStrings.waitForSolutionUpgrade));
            }
            else
            {
                // The file has been renamed and we can't use "Upgrade" command, using "Retract then Deploy" command instead.
                commands.Add(new CreateRetractionJobCommand(parent, installConfig));
                commands.Add(new WaitForJobCompletionCommand(parent, installConfig, Resources.CommonUIStrings.waitForSolutionRetraction));
                commands.Add(new RemoveSolutionCommand(parent, installConfig));

                commands.Add(new AddSolutionCommand(parent, installConfig));
                // The targets are read while the list is being built, before any command runs, so
                // they reflect where the old solution is deployed. The value is null when the
                // solution has no web-application resource.
                commands.Add(new CreateDeploymentJobCommand(parent, installConfig, GetDeployedApplications(installConfig.Solution.Id)));
                
                commands.Add(new WaitForJobCompletionCommand(parent,  installConfig, Resources.CommonUIStrings.waitForSolutionDeployment));

                //No need to reactivate features here
            }

            // Always do this
            commands.Add(new RegisterVersionNumberCommand(parent, installConfig));
            return commands;
        }

        #endregion

        /// <summary>
        /// Compares the farm's stored solution name with the file name, ignoring case, so
        /// "Product.wsp" against "PRODUCT.WSP" is not renamed. A solution that is absent from the
        /// farm also counts as not renamed.
        /// </summary>
        private bool IsSolutionRenamed(Guid solutionId, string fileName)
        {
            SPFarm farm = SPFarm.Local;
            SPSolution solution = farm.Solutions[solutionId];
            if (solution == null)
                return false;
            return !solution.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null for a solution that has no web-application resources.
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
