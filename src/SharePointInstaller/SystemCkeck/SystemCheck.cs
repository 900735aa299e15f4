/*
 * Checks the SharePoint environment before installing. They cover farm administrator rights, the
 * administration service state, the state of the configured features, and whether MOSS is present.
 * Each check overrides DoExecute to return a SystemCheckResult or throw InstallException, and most
 * guard themselves with CanRun on IsWSSInstalled. The feature check sets OkText and ErrorText to a
 * summary built from counts of how each configured feature is already installed in the farm.
 */
using System;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.SharePoint.Administration;
using ElriFen.SharePointInstaller.Resources;

namespace ElriFen.SharePointInstaller.SystemCkeck {
    public class AdminRightsCheck : CheckBase {
        public AdminRightsCheck() : base("AdminRightsCheck") { }

        protected override SystemCheckResult DoExecute() {
            try {
                if (SPFarm.Local.CurrentUserIsAdministrator()) {
                    return SystemCheckResult.Success;
                }
                return SystemCheckResult.Error;
            } catch (NullReferenceException) {
                throw new InstallException(CommonUIStrings.installExceptionDatabase);
            } catch (Exception ex) {
                throw new InstallException(ex.Message, ex);
            }
        }

        protected override bool CanRun {
            get { return IsWSSInstalled; }
        }
    }

    public class AdminServiceCheck : CheckBase {
        private string adminServiceName = string.Empty;

        internal AdminServiceCheck() : base("AdminServiceCheck") { }

        protected override SystemCheckResult DoExecute() {
            try {
                using (ServiceController adminServiceController = new ServiceController(SharePointEnvironment.AdministrationServiceName)) {
                    // Only a Running status passes. Stopped, paused or pending states all give
                    // Error.
                    return adminServiceController.Status == ServiceControllerStatus.Running
                               ? SystemCheckResult.
                                     Success
                               : SystemCheckResult.Error;
                }
            } catch (System.ComponentModel.Win32Exception w32ex) {
                log.Error(w32ex.Message, w32ex);
            } catch (InvalidOperationException invalidOpEx) {
                log.Error(invalidOpEx.Message, invalidOpEx);
            }
            return SystemCheckResult.Inconclusive;
        }

        protected override bool CanRun {
            get { return IsWSSInstalled; }
        }
    }

    public class FeaturesCheck : CheckBase {
        internal FeaturesCheck() : base("FeaturesCheck") { }

        protected override SystemCheckResult DoExecute() {
            try {
                string errorText = "?";

                // With no feature list configured, the check passes and shows that text.
                if (InstallConfiguration.FeatureId == null) {
                    errorText = "No features specified";
                    OkText = errorText;
                    return SystemCheckResult.Success;
                }

				// Counters
				int countFeaturesNotInstalled = 0;
				int countFeaturesInstalledByThisSolution = 0;
                int countFeaturesInstalledUnknownSolution = 0;
				int countFeaturesConflict = 0;

				// Count feature statuses
                foreach (Guid? featureId in InstallConfiguration.FeatureId) {
                    // Null entries are skipped and fall in no count, yet FeatureId.Count in the
                    // mixed message still includes them.
                    if (featureId == null) continue;

                    try {
						// Get the feature definition for here
						SPFeatureDefinition feat = SPFarm.Local.FeatureDefinitions[featureId.Value];

						if (feat == null) {
							// Feature isn't installed at all
							++countFeaturesNotInstalled;
						}
						// This is the right feature
						else if (feat.SolutionId == InstallConfiguration.SolutionId) {
							++countFeaturesInstalledByThisSolution;
						}
                        else if (feat.SolutionId == Guid.Empty) {
                            ++countFeaturesInstalledUnknownSolution;
                        }
						// Feature is from someone else
						else {
							++countFeaturesConflict;
						}
                    } catch (Exception e) {
                        // The outer catch wraps this again, keeping this message text.
                        throw new InstallException("Exception checking for feature: " + featureId.Value.ToString() + ": " + e.Message);
                    }
				}

                // No installed features
                if (countFeaturesNotInstalled > 0 &&
                    countFeaturesInstalledByThisSolution == 0 &&
                    countFeaturesConflict == 0 && 
                    countFeaturesInstalledUnknownSolution == 0) {
					// The "new" text is used only when every counted feature is not installed. If
					// nothing was counted because all entries were null, the mixed text is used.
					errorText = InstallConfiguration.FormatString(CommonUIStrings.featuresNewText, countFeaturesNotInstalled);
				}
                else if (countFeaturesNotInstalled == 0 &&
                    countFeaturesInstalledByThisSolution > 0 &&
					countFeaturesConflict == 0 && 
                    countFeaturesInstalledUnknownSolution == 0) {
					errorText = InstallConfiguration.FormatString(CommonUIStrings.featuresInstalledText, countFeaturesInstalledByThisSolution);
				}
				else {
                    // For example, with three features where two are not installed and one belongs
                    // to this solution, the arguments are 3, 2, 1, 0, 0.
                    errorText = InstallConfiguration.FormatString(CommonUIStrings.featuresMixedText,
                        InstallConfiguration.FeatureId.Count, countFeaturesNotInstalled,
						countFeaturesInstalledByThisSolution, countFeaturesConflict, countFeaturesInstalledUnknownSolution);
				}

                // The same summary is stored as both texts, so whichever result follows is shown
                // with it.
                OkText = errorText;
                ErrorText = errorText;

                // Once the solution is installed, every feature must come from it. Before
                // installing, every feature must be absent, so one feature already from this
                // solution still gives Error.
                if (InstallConfiguration.SolutionInstalled) {
                    if (countFeaturesNotInstalled > 0 || countFeaturesConflict > 0 || countFeaturesInstalledUnknownSolution > 0) return SystemCheckResult.Error;
                }
                else {
                    if (countFeaturesInstalledByThisSolution > 0 || countFeaturesConflict > 0 || countFeaturesInstalledUnknownSolution > 0) return SystemCheckResult.Error;
                }

                return SystemCheckResult.Success;
            } catch (NullReferenceException) {
                throw new InstallException(CommonUIStrings.installExceptionDatabase);
            } catch (Exception ex) {
                throw new InstallException(ex.Message, ex);
            }
        }

        protected override bool CanRun {
            get { return IsWSSInstalled; }
        }
    }

    public class MOSSInstalledCheck : CheckBase {
        internal MOSSInstalledCheck() : base("MOSSInstalledCheck") { }

        protected override SystemCheckResult DoExecute() {
            // There is no CanRun override here, so the base behaviour decides whether this check
            // runs.
            return IsMOSSInstalled ? SystemCheckResult.Success : SystemCheckResult.Error;
        }
    }
}
