/*
 * A setup step that deletes this solution's version entry from the local farm's property bag. The
 * work is in a static method that needs only the install config.
 */
namespace ElriFen.SharePointInstaller
{
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Removes the solution's version number from the farm's property bag.
    /// </summary>
    internal class UnregisterVersionNumberCommand : Command
    {
        internal UnregisterVersionNumberCommand(InstallProcessControl parent, Model.InstallConfig installConfig)
            : base(parent, installConfig)
        {
        }

        internal override string Description
        {
            get { return Resources.CommonUIStrings.unregisterVersionNumberCommand; }
        }

        protected internal override bool Execute()
        {
            RemoveVersion(installConfig);
            return true;
        }

        internal static void RemoveVersion(Model.InstallConfig installConfig)
        {
            SPFarm farm = SPFarm.Local;
            // Hashtable.Remove does nothing when the key is absent, so this step also succeeds
            // when no version was registered.
            farm.Properties.Remove(installConfig.Solution.VersionKeyName);
            // Without Update the removal stays in this in-memory bag and is never saved to the
            // farm.
            farm.Update();
        }
    }
}
