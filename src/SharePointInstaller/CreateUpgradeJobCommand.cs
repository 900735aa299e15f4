namespace ElriFen.SharePointInstaller
{
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Upgrades the solution in the store in place with the package beside the configuration.
    /// </summary>
    internal class CreateUpgradeJobCommand : Command
    {
        internal CreateUpgradeJobCommand(InstallProcessControl parent, Model.InstallConfig installConfig)
            : base(parent, installConfig)
        {
        }

        internal override string Description
        {
            get { return Resources.CommonUIStrings.createUpgradeJobCommand; }
        }

        protected internal override bool Execute()
        {
            SPFarm.Local.Solutions[installConfig.Solution.Id].Upgrade(installConfig.SolutionFilePath);
            return true;
        }
    }
}
