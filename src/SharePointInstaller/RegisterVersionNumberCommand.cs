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

        internal static string GetVersionKey(Model.InstallConfig installConfig)
        {
            return string.Format("ElriFenSolution_{0}_Version", installConfig.Solution.Id.ToString());
        }

        protected internal override bool Execute()
        {
            SPFarm farm = SPFarm.Local;
            farm.Properties[GetVersionKey(installConfig)] = new Version(installConfig.Solution.GetSolutionFileForCurrentEnvironment().Version);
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
