/*
 * Activates each configured feature at the scope its farm definition declares, and on rollback
 * deactivates them the same way. Execute and Rollback both walk the features list in order. Each
 * looks up the feature's Id in the local farm's feature definitions and switches on Scope to an
 * activate or deactivate helper inherited from FeatureCommand. The web applications given at
 * construction go to the web-application, site and web helpers. A feature with no definition in
 * the farm, or with a scope outside the four cases, is skipped.
 */
namespace ElriFen.SharePointInstaller
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    internal class ActivateFeaturesCommand : FeatureCommand
    {
        /// <summary>
        /// Passed unchanged to every non-farm scope helper; farm-scoped features ignore it.
        /// </summary>
        private IList<SPWebApplication> applications;
        private List<Model.FeatureInfo> features;

        internal ActivateFeaturesCommand(InstallProcessControl parent, IList<SPWebApplication> applications, List<Model.FeatureInfo> features, ElriFen.SharePointInstaller.Model.InstallConfig installConfig)
            : base(parent, installConfig)
        {
            this.applications = applications;
            this.features = features;
        }

        /// <summary>
        /// Returns true once every feature has been handled. The first failure ends the loop, so
        /// features after it are not activated.
        /// </summary>
        protected internal override bool Execute()
        {
            foreach (Model.FeatureInfo feature in features)
            {
                Guid id = feature.Id;

                // An error stops the step as an InstallException, so the install fails and rolls
                // back.
                try
                {
                    SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[id];
                    // A null definition means the farm does not know the feature; it is skipped
                    // without error rather than failing the step.
                    if (definition != null)
                    {
                        switch (definition.Scope)
                        {
                            case SPFeatureScope.Farm:
                                ActivateFarmFeature(id);
                                break;
                            case SPFeatureScope.WebApplication:
                                ActivateApplicationFeature(id, this.applications);
                                break;
                            case SPFeatureScope.Site:
                                ActivateSiteFeature(id, this.applications);
                                break;
                            case SPFeatureScope.Web:
                                ActivateWebFeature(id, this.applications);
                                break;
                        }
                    }
                }
                catch (Exception error)
                {
                    throw new InstallException(error.Message, error);
                }
            }
            return true;
        }

        /// <summary>
        /// Mirrors Execute with the deactivate helpers but has no try/catch, so an exception
        /// reaches the caller unwrapped and the remaining features are not deactivated.
        /// </summary>
        protected internal override bool Rollback()
        {
            foreach (Model.FeatureInfo feature in features)
            {
                Guid id = feature.Id;

                SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[id];
                if (definition != null)
                {
                    switch (definition.Scope)
                    {
                        case SPFeatureScope.Farm:
                            DeactivateFarmFeature(id);
                            break;
                        case SPFeatureScope.WebApplication:
                            DeactivateApplicationFeature(id, this.applications);
                            break;
                        case SPFeatureScope.Site:
                            DeactivateSiteFeature(id, this.applications);
                            break;
                        case SPFeatureScope.Web:
                            DeactivateWebFeature(id, this.applications);
                            break;
                    }
                }
            }
            return true;
        }

        internal override string Description
        {
            get { return ElriFen.SharePointInstaller.Resources.CommonUIStrings.activatingFeatures; }
        }
    }
}
