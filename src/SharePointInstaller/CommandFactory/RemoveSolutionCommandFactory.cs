/*
 * Builds the removal sequence for one solution: retract it, wait for the retraction job, delete it
 * from the farm and remove its registered version. A required component gets an empty list, so
 * nothing runs for it.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Administration;

namespace ElriFen.SharePointInstaller.CommandFactory
{
    public class RemoveSolutionCommandFactory : ICommandFactory
    {
        private Model.InstallConfig installConfig;
        private InstallOptions installOptions;

        public RemoveSolutionCommandFactory(Model.InstallConfig installConfig, InstallOptions installOptions)
        {
            this.installConfig = installConfig;
            this.installOptions = installOptions;
        }
        #region ICommandFactory Members

        public CommandList CreateCommands(InstallProcessControl parent)
        {
            CommandList commands = new CommandList();

            // We should not uninstall  required components.
            // Required components will be removed with the WSPs that require them
            if (!installConfig.Solution.RequiredComponent)
            {
                // Retraction must finish before the solution can be removed, which is why the wait
                // sits between the retraction job and the removal command.
                commands.Add(new CreateRetractionJobCommand(parent, installConfig));
                commands.Add(new WaitForJobCompletionCommand(parent, installConfig, Resources.CommonUIStrings.waitForSolutionRetraction));
                commands.Add(new RemoveSolutionCommand(parent, installConfig));
                // Unregistering comes last, so the recorded version stays in place while the
                // solution is still present.
                commands.Add(new UnregisterVersionNumberCommand(parent, installConfig));
            }
            return commands;
        }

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
        #endregion
    }
}
