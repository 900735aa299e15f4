/*
 * Base for install steps. Each step holds the owning InstallProcessControl and an optional install
 * configuration and exposes a Description; Execute and Rollback default to doing nothing and
 * returning true.
 */
namespace ElriFen.SharePointInstaller
{
    /// <summary>
    ///     baseclass for install steps
    /// </summary>
    public abstract class Command
    {
        private readonly InstallProcessControl parent;
        protected readonly Model.InstallConfig installConfig;

        internal abstract string Description
        {
            get;
        }


        /// <summary>
        /// Chains to the two-argument constructor with a null configuration.
        /// </summary>
        protected Command(InstallProcessControl parent) : this(parent, null)
        {
        }

        /// <summary>
        /// The field initializer runs before either constructor body, so every command gets its own
        /// logger reference at construction.
        /// </summary>
        protected ILog log = LogManager.GetLogger();

        protected Command(InstallProcessControl parent, Model.InstallConfig installConfig)
        {
            this.parent = parent;
            this.installConfig = installConfig;
        }

        internal InstallProcessControl Parent
        {
            get { return parent; }
        }

        internal Model.InstallConfig Config
        {
            get { return installConfig; }
        }


        protected internal virtual bool Execute()
        {
            return true;
        }

        protected internal virtual bool Rollback()
        {
            return true;
        }
    }
}
