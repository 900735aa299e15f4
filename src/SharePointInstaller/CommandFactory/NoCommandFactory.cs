/*
 * Supplies an empty command list for an action that needs no work.
 */
namespace ElriFen.SharePointInstaller.CommandFactory
{
    public class NoCommandFactory : ICommandFactory
    {

        #region Implementation of ICommandFactory

        public CommandList CreateCommands(InstallProcessControl parent)
        {
            return new CommandList();
        }

        #endregion
    }
}
