namespace ElriFen.SharePointInstaller
{
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Done once the solution has no timer job left, or is gone. False means: ask again later.
    /// </summary>
    internal class WaitForJobCompletionCommand : Command
    {
        private readonly string description;

        internal WaitForJobCompletionCommand(InstallProcessControl parent, Model.InstallConfig installConfig, string description)
            : base(parent, installConfig)
        {
            this.description = description;
        }

        internal override string Description
        {
            get { return description; }
        }

        protected internal override bool Execute()
        {
            SPSolution solution = SPFarm.Local.Solutions[installConfig.Solution.Id];
            return solution == null || !solution.JobExists;
        }
    }
}
