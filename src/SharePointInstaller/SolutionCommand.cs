namespace ElriFen.SharePointInstaller
{
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Base class for the steps that change the config's solution in the farm's solution store.
    /// </summary>
    public abstract class SolutionCommand : Command
    {
        protected SolutionCommand(InstallProcessControl parent, Model.InstallConfig installConfig) : base(parent, installConfig)
        {
        }

        /// <summary>
        /// Deletes the solution from the store when it is there.
        /// </summary>
        protected void RemoveSolution()
        {
            SPSolution solution = SPFarm.Local.Solutions[installConfig.Solution.Id];
            if (solution != null)
            {
                solution.Delete();
            }
        }
    }
}
