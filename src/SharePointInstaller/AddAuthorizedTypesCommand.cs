/*
 * Install step that adds the configured workflow authorized types to the web.config modifications
 * through the base class helpers, and removes them again on rollback.
 */
namespace ElriFen.SharePointInstaller
{
    using System.Collections.Generic;
    using Microsoft.SharePoint.Administration;
    using ElriFen.SolutionInstaller;
    using ElriFen.SolutionInstaller.WebConfigModification;

    public class AddAuthorizedTypesCommand : AuthorizedTypesCommand
    {
        internal AddAuthorizedTypesCommand(InstallProcessControl parent, IList<SPWebApplication> applications, SPBAuthorizedTypes authorizedTypes)
            : base(parent, applications, authorizedTypes)
        {
        }

        /// <summary>
        /// Passes the helper's result through, so false means nothing was applied: the application
        /// list was null, or a web.config update job was pending on a multi-server farm. Any
        /// exception becomes an InstallException whose message is the full exception text.
        /// </summary>
        protected internal override bool Execute()
        {
            bool result = false;
            try
            {
                result = this.AddAuthorizedTypes();
            }
            catch (System.Exception error)
            {
                throw new InstallException(error.ToString(), error);
            }
            return result;
        }

        /// <summary>
        /// Same wrapping as Execute, but queues the entries for removal instead.
        /// </summary>
        protected internal override bool Rollback()
        {
            bool result = false;
            try
            {
                result = this.RemoveAuthorizedTypes();
            }
            catch (System.Exception error)
            {
                throw new InstallException(error.ToString(), error);
            }
            return result;
        }


        internal override string Description
        {
            get { return string.Empty; }
        }


    }
}
