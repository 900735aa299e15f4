/*
 * Stops the installation with an error when any solution listed as conflicting in the
 * configuration already exists in the local farm's solution store. Otherwise the check reports
 * success with its OK text.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using ElriFen.SharePointInstaller.Resources;

namespace ElriFen.SharePointInstaller.SystemCkeck {
	public class SolutionConflictCheck : CheckBase {
        public SolutionConflictCheck() : base("SolutionConflictCheck") {
		}

        protected override SystemCheckResult  DoExecute() {
			// The first conflicting solution found ends the check by throwing, so later IDs are
			// not examined and only that solution's name appears in the message.
			foreach (Guid incompatibleSolutionId in ConfigManager.ConflictSolutionIds) {
				SPSolution incompatibleSolution = SPFarm.Local.Solutions[incompatibleSolutionId];
				if (incompatibleSolution != null) {
                    throw new InstallException(string.Format(CommonUIStrings.solutionConflictCheckErrorText, incompatibleSolution.Name));
				}
			}

			OkText = CommonUIStrings.solutionConflictCheckOKText;
			return SystemCheckResult.Success;
		}

        protected override bool CanRun
        {
            get { return SolutionConflictCheck.IsNeedToCheckSolutionConflict; }
        }

        /// <summary>
        /// This is false only when no conflict list is configured at all. An empty list still
        /// counts as needing the check.
        /// </summary>
        public static bool IsNeedToCheckSolutionConflict
        {
            get
            {
                return ConfigManager.ConflictSolutionIds != null;
            }
        }
    }
}
