/*
 * Gives derived steps activate and deactivate helpers built on one shared loop over lazily
 * produced feature collections. The sequences yield one collection for the farm, one per web
 * application, one per site collection, or one per web in every site collection. Each public
 * helper pairs a scope's sequence with its log texts and passes them to Activate or Deactivate.
 * Those log once, then change only the locations where the feature's presence calls for it,
 * logging a skip everywhere else. Because the site and web sequences are iterators, each SPSite
 * and SPWeb is opened, used and disposed as the loop advances.
 */
namespace ElriFen.SharePointInstaller
{
    using System;
    using System.Collections.Generic;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using ElriFen.SharePointInstaller.Resources;

    /// <summary>
    /// Base class for the steps that activate and deactivate features: at the farm, at each given
    /// web application, at each of their site collections or at each web of those.
    /// </summary>
    internal abstract class FeatureCommand : Command
    {
        protected FeatureCommand(InstallProcessControl parent, Model.InstallConfig installConfig) : base(parent, installConfig)
        {
        }

        protected void ActivateFarmFeature(Guid featureId)
        {
            Activate(featureId, FarmFeatures(), CommonUIStrings.activateFarmFeatureMessage, CommonUIStrings.ActivatingSkipped_FeatureAlreadyActiveOnFarm);
        }

        protected void ActivateApplicationFeature(Guid featureId, IList<SPWebApplication> applications)
        {
            Activate(featureId, ApplicationFeatures(applications), CommonUIStrings.activateWebAppFeatureMessage, CommonUIStrings.ActivatingSkipped_FeatureAlreadyActiveOnWebApp);
        }

        protected void ActivateSiteFeature(Guid featureId, IList<SPWebApplication> applications)
        {
            Activate(featureId, SiteFeatures(applications), CommonUIStrings.activateSiteCollectionFeatureMessage, CommonUIStrings.ActivatingSkipped_FeatureAlreadyActiveOnSite);
        }

        protected void ActivateWebFeature(Guid featureId, IList<SPWebApplication> applications)
        {
            Activate(featureId, WebFeatures(applications), CommonUIStrings.activateWebFeatureMessage, CommonUIStrings.ActivatingSkipped_FeatureAlreadyActiveOnWeb);
        }

        protected void DeactivateFarmFeature(Guid featureId)
        {
            Deactivate(featureId, FarmFeatures(), CommonUIStrings.deactivateFarmFeatureMessage, CommonUIStrings.DeactivatingSkipped_FeatureAlreadyActiveOnFarm);
        }

        protected void DeactivateApplicationFeature(Guid featureId, IList<SPWebApplication> applications)
        {
            Deactivate(featureId, ApplicationFeatures(applications), CommonUIStrings.deactivateWebAppFeatureMessage, CommonUIStrings.DeactivatingSkipped_FeatureAlreadyActiveOnWebApp);
        }

        protected void DeactivateSiteFeature(Guid featureId, IList<SPWebApplication> applications)
        {
            Deactivate(featureId, SiteFeatures(applications), CommonUIStrings.deactivateSiteCollectionFeatureMessage, CommonUIStrings.DeactivatingSkipped_FeatureAlreadyActiveOnSite);
        }

        protected void DeactivateWebFeature(Guid featureId, IList<SPWebApplication> applications)
        {
            Deactivate(featureId, WebFeatures(applications), CommonUIStrings.deactivateWebFeatureMessage, CommonUIStrings.DeactivatingSkipped_FeatureAlreadyActiveOnWeb);
        }

        /// <summary>
        /// Adds the feature only where it is not already active, so running the step twice adds it
        /// once per location; every other location gets a skip line in the log.
        /// </summary>
        private void Activate(Guid featureId, IEnumerable<SPFeatureCollection> locations, string message, string skippedText)
        {
            log.Info(message + " " + featureId);
            foreach (SPFeatureCollection features in locations)
            {
                // The indexer returns null when the feature is not active in this collection.
                if (features[featureId] == null)
                {
                    features.Add(featureId);
                }
                else
                {
                    log.Info(skippedText + " " + featureId);
                }
            }
        }

        /// <summary>
        /// Mirrors Activate: the feature is removed only where it is present, and a location
        /// without it is logged and skipped.
        /// </summary>
        private void Deactivate(Guid featureId, IEnumerable<SPFeatureCollection> locations, string message, string skippedText)
        {
            log.Info(message + " " + featureId);
            foreach (SPFeatureCollection features in locations)
            {
                if (features[featureId] != null)
                {
                    features.Remove(featureId);
                }
                else
                {
                    log.Info(skippedText + " " + featureId);
                }
            }
        }

        private static IEnumerable<SPFeatureCollection> FarmFeatures()
        {
            // A sequence with one element lets the farm scope go through the same loop as the
            // scopes with many locations.
            yield return SPFarm.Local.Features;
        }

        /// <summary>
        /// Enumeration is deferred, so a null list throws only when Activate or Deactivate starts
        /// its foreach, not when this method is called.
        /// </summary>
        private static IEnumerable<SPFeatureCollection> ApplicationFeatures(IList<SPWebApplication> applications)
        {
            foreach (SPWebApplication application in applications)
            {
                yield return application.Features;
            }
        }

        private static IEnumerable<SPFeatureCollection> SiteFeatures(IList<SPWebApplication> applications)
        {
            foreach (SPWebApplication application in applications)
            {
                foreach (SPSite site in application.Sites)
                {
                    // Disposal happens when the consumer moves to the next item, or when it
                    // abandons the loop and the iterator is disposed. Activate and Deactivate use
                    // each collection before moving on, so the site is still open while they do.
                    using (site)
                    {
                        yield return site.Features;
                    }
                }
            }
        }

        private static IEnumerable<SPFeatureCollection> WebFeatures(IList<SPWebApplication> applications)
        {
            foreach (SPWebApplication application in applications)
            {
                foreach (SPSite site in application.Sites)
                {
                    using (site)
                    {
                        // AllWebs yields every web of the site collection, so a web-scoped feature
                        // is handled on the root web and on all subwebs, each disposed after its
                        // turn.
                        foreach (SPWeb web in site.AllWebs)
                        {
                            using (web)
                            {
                                yield return web.Features;
                            }
                        }
                    }
                }
            }
        }
    }
}
