/*
 * Records the version of the solution file chosen for the current SharePoint environment in the
 * farm's property bag and saves it. Rollback removes the entry through the unregister command's
 * shared helper.
 */
namespace ElriFen.SharePointInstaller
{
    using System;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Stores the version of the solution file in the farm's property bag, under the key that
    /// SolutionInfo.InstalledVersion reads.
    /// </summary>
    internal class RegisterVersionNumberCommand : Command
    {
        internal RegisterVersionNumberCommand(InstallProcessControl parent, Model.InstallConfig installConfig)
            : base(parent, installConfig)
        {
        }

        internal override string Description
        {
            get { return Resources.CommonUIStrings.registerVersionNumberCommand; }
        }

        protected internal override bool Execute()
        {
            SPFarm farm = SPFarm.Local;
            // The stored value is a Version object, not the raw string. A malformed version string
            // throws here, which fails the step and starts the rollback.
            farm.Properties[installConfig.Solution.VersionKeyName] = new Version(installConfig.Solution.GetSolutionFileForCurrentEnvironment().Version);
            // Update persists the property bag; without it the new entry would stay only in this
            // in-memory farm object.
            farm.Update();
            return true;
        }

        protected internal override bool Rollback()
        {
            UnregisterVersionNumberCommand.RemoveVersion(installConfig);
            return true;
        }
    }
}
