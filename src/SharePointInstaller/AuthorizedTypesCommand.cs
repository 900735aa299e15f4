/*
 * Shared base for install steps that add or remove workflow authorized-type entries in web.config.
 * Each helper picks one web application: the first one given, or a farm default when the list is
 * empty. It queues one authorized-type node per configured item on an SPBWebConfigOperator, then
 * calls Update so the change is stored on the farm's web service and applied. On a farm with more
 * than one timer service instance, nothing is changed while a web.config update timer job with the
 * version's title is defined or running. In that case the helper returns false instead.
 */
namespace ElriFen.SharePointInstaller
{
    using System.Collections.Generic;
    using Microsoft.SharePoint.Administration;
    using ElriFen.SolutionInstaller;
    using ElriFen.SolutionInstaller.WebConfigModification;

    public abstract class AuthorizedTypesCommand : Command
    {
        /// <summary>
        /// Only the first entry is used. An empty list falls back to GetDefaultApplication, and
        /// null makes both helpers return false.
        /// </summary>
        protected IList<SPWebApplication> applications;
        protected IList<SPWebApplication> executedApplications;
        protected IList<SPWebApplication> revertedApplications;
        protected SPBAuthorizedTypes authorizedTypes;
        private static readonly string webConfigUpdateJobTitle = "Windows SharePoint Services Web.Config Update";
        private static readonly string webConfigUpdateJobTitle14 = "Microsoft SharePoint Foundation Web.Config Update";
        private static readonly string webConfigUpdateJobTitle15 = "Microsoft SharePoint Foundation Web.Config Update";
        private static readonly string webConfigUpdateJobTitle16 = "Microsoft SharePoint Foundation Web.Config Update";

        /// <summary>
        /// Chooses the timer job title by the installed product, checking older products first. For
        /// example, a farm where only IsMOSS2010Installed is true gets webConfigUpdateJobTitle14,
        /// and a farm matching no check falls back to that same title.
        /// </summary>
        private string WebConfigUpdateJobTitle
        {
            get 
            {
                if (SharePointEnvironment.IsWSS3Installed || SharePointEnvironment.IsMOSS2007Installed)
                {
                    return webConfigUpdateJobTitle;
                }
                else if (SharePointEnvironment.IsWSS4Installed || SharePointEnvironment.IsMOSS2010Installed)
                {
                    return webConfigUpdateJobTitle14;
                }
                else if (SharePointEnvironment.IsWSS5Installed || SharePointEnvironment.IsMOSS2013Installed)
                {
                    return webConfigUpdateJobTitle15;
                }
                else if (SharePointEnvironment.IsMOSS2016Installed)
                {
                    return webConfigUpdateJobTitle16;
                }
                else
                {
                    return webConfigUpdateJobTitle14;
                }
            }
        }

        /// <summary>
        /// Passes null as the install configuration, so Config is null for these steps.
        /// </summary>
        internal AuthorizedTypesCommand(InstallProcessControl parent, IList<SPWebApplication> applications, SPBAuthorizedTypes authorizedTypes)
            : base(parent, null)
        {
            this.applications = applications;
            this.authorizedTypes = authorizedTypes;
            this.executedApplications = new List<SPWebApplication>();
            this.revertedApplications = new List<SPWebApplication>();
        }

        /// <summary>
        /// Does nothing and returns true; subclasses do the work through the protected helpers.
        /// </summary>
        protected internal override bool Execute()
        {
            return true;
        }

        protected internal override bool Rollback()
        {
            return true;
        }

        internal override string Description
        {
            get { return string.Empty; }
        }


        /// <summary>
        /// Returns true once Update has run, even when authorizedTypes.Items is empty. In that case
        /// no node is queued and Update writes nothing.
        /// </summary>
        protected bool AddAuthorizedTypes()
        {
            if (this.applications == null)
            {
                return false;
            }

            SPWebApplication webApplication = null;
            if (this.applications.Count == 0)
            {
                webApplication = this.GetDefaultApplication();
            }
            else
            {
                webApplication = this.applications[0];
            }
            
            // The operator only records nodes; web.config is not touched until Update.
            SPBWebConfigOperator operation = new SPBWebConfigOperator(webApplication);

            foreach (SPBAuthorizedType authorizedType in authorizedTypes.Items)
            {
                SPBWebConfigAuthorizedTypeNode authorizedTypeNode = new SPBWebConfigAuthorizedTypeNode(
                    authorizedType.AssemblyName,
                    authorizedType.NameSpace,
                    authorizedType.TypeName);
                operation.AddChildNode(authorizedTypeNode);
            }

            SPFarm farm = SPFarm.Local;

            // The pending-job check only runs with more than one timer service instance, so a
            // single-instance farm always proceeds. For example, with 2 instances and the update
            // job still defined, the method returns false and the queued nodes are discarded with
            // the local operator.
            if (farm.TimerService.Instances.Count > 1)
            {
                if (SolutionInstaller.SharePointTimerJobHelper.IsJobDefined(farm, WebConfigUpdateJobTitle) ||
                    SolutionInstaller.SharePointTimerJobHelper.IsJobRunning(farm, WebConfigUpdateJobTitle))
                {
                    return false;
                }
            }

            operation.Update();

            return true;
        }

        /// <summary>
        /// Same flow as AddAuthorizedTypes, but each node is queued for removal. Update then
        /// deletes stored modifications with the same full name, path and owner, and writes only if
        /// at least one was removed.
        /// </summary>
        protected bool RemoveAuthorizedTypes()
        {
            if (this.applications == null)
            {
                return false;
            }

            SPWebApplication webApplication = null;
            if (this.applications.Count == 0)
            {
                webApplication = this.GetDefaultApplication();
            }
            else
            {
                webApplication = this.applications[0];
            }

            SPBWebConfigOperator operation = new SPBWebConfigOperator(webApplication);

            foreach (SPBAuthorizedType authorizedType in authorizedTypes.Items)
            {
                SPBWebConfigAuthorizedTypeNode authorizedTypeNode = new SPBWebConfigAuthorizedTypeNode(
                    authorizedType.AssemblyName,
                    authorizedType.NameSpace,
                    authorizedType.TypeName);
                operation.RemoveChildNode(authorizedTypeNode);
            }

            SPFarm farm = SPFarm.Local;

            if (farm.TimerService.Instances.Count > 1)
            {
                if (SolutionInstaller.SharePointTimerJobHelper.IsJobDefined(farm, WebConfigUpdateJobTitle) ||
                    SolutionInstaller.SharePointTimerJobHelper.IsJobRunning(farm, WebConfigUpdateJobTitle))
                {
                    return false;
                }
            }

            operation.Update();
            return true;
        }

        /// <summary>
        /// Returns the first content web application, or the first administration web application
        /// when there are no content ones; null if both collections are empty.
        /// </summary>
        private SPWebApplication GetDefaultApplication()
        {
            SPWebApplication defaultApplication = null;

            if (SPWebService.ContentService.WebApplications.IsEmpty)
            {
                foreach (SPWebApplication application in SPWebService.AdministrationService.WebApplications)
                {
                    defaultApplication = application;
                    break;
                }
            }
            else
            {
                foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
                {
                    defaultApplication = application;
                    break;
                }
            }

            return defaultApplication;
        }
    }
}
