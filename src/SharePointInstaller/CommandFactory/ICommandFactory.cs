/*
 * Declares the contract that turns one install operation into an ordered list of commands.
 */
namespace ElriFen.SharePointInstaller.CommandFactory
{
    public interface ICommandFactory
    {
        CommandList CreateCommands(InstallProcessControl parent);
    }
}
