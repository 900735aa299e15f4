/*
 * Deletes the solution through the base class's RemoveSolution and completes on its first try.
 * Nothing here overrides Rollback, so its undo behaviour is whatever the base classes provide.
 */
namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// Deletes the solution from the farm's solution store.
    /// </summary>
    internal class RemoveSolutionCommand : SolutionCommand
    {
        internal RemoveSolutionCommand(InstallProcessControl parent, Model.InstallConfig installConfig)
            : base(parent, installConfig)
        {
        }

        internal override string Description
        {
            get { return Resources.CommonUIStrings.removeSolutionCommand; }
        }

        protected internal override bool Execute()
        {
            RemoveSolution();
            return true;
        }
    }
}
