/*
 * Describes one installable product configuration and decides what can be done with it. The
 * default action is worked out once from the solution's farm state and then cached, and
 * OptionalActions builds the allowed choices from it. Title and SolutionFilePath depend on the
 * solution file chosen for the current SharePoint version. Configurations sort by Sequence.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ElriFen.SharePointInstaller.Resources;

namespace ElriFen.SharePointInstaller.Model
{
    [Serializable]
    public class InstallConfig : IComparable
    {


         /// <summary>
         /// Cache for DefaultInstallAction: it stays null until the first read, after which the
         /// farm state is not checked again.
         /// </summary>
         private InstallAction? defaultInstallAction = null;
        public String ProductName { get; set; }

        public SolutionInfo Solution { get; set; }

        // Not configurable
        [XmlIgnore]
        public string FullPath { get; set; }

        [XmlIgnore]
        public string SolutionFilePath
        {
            get
            {
                // The solution file is expected next to the configuration file: FullPath
                // C:\setup\config.xml with file name a.wsp gives C:\setup\a.wsp.
                string path = System.IO.Path.GetDirectoryName(FullPath);
                return string.Format("{0}\\{1}", path, Solution.GetSolutionFileForCurrentEnvironment().FileName);
            }
        }

        [XmlIgnore]
        public InstallAction DefaultInstallAction
        {
            get
            {
                // This check runs before the cache is read, so every read throws while the
                // solution files do not fully cover the current SharePoint version.
                if (! Solution.CanInstallOnCurrentEnvironment())
                {
                    throw new InstallException(CommonUIStrings.solutionNotSupportSharePointVersion);
                }

                if (!defaultInstallAction.HasValue)
                {
                    SolutionFileInfo currSolFileInfo = Solution.GetSolutionFileForCurrentEnvironment();
                    Version currSolutionVersion = new Version(currSolFileInfo.Version);
                    if (Solution.IsInstalled)
                    {
                        if (Solution.InstalledVersion.Major == 0 || Solution.InstalledVersion >= currSolutionVersion)
                        {
                            // Do not repair required component, they will be repaired when the WSP that needs them is repaired.
                            if (Solution.RequiredComponent)
                            {
                                defaultInstallAction = InstallAction.Nothing;
                            }
                            else
                            {
                                defaultInstallAction = InstallAction.Repair;
                            }
                        }
                        else
			            {
                            defaultInstallAction = InstallAction.Upgrade;
                        }
                    }
                    else
		            {
                        defaultInstallAction = InstallAction.Install;
                    }
                }

                return defaultInstallAction.Value;
            }
        }

        [XmlIgnore]
        public InstallAction SelectedAction { get; set; }

        [XmlIgnore]
        public InstallAction OptionalActions
        {
            get
            {
                InstallAction optionalActions = InstallAction.Nothing;
                // Each default widens into the actions a user may pick instead: an Upgrade default
                // also allows Repair and Remove, and a Repair default also allows Remove.
                switch (DefaultInstallAction)
                {
                    case InstallAction.Nothing:
                        optionalActions = InstallAction.Nothing;
                        break;
                    case InstallAction.Install:
                        optionalActions = InstallAction.Install;
                        break;
                    case InstallAction.Remove:
                        optionalActions = InstallAction.Remove;
                        break;
                    case InstallAction.Repair:
                        optionalActions = InstallAction.Repair | InstallAction.Remove;
                        break;
                    case InstallAction.Upgrade:
                        optionalActions = InstallAction.Upgrade | InstallAction.Repair | InstallAction.Remove;
                        break;
                }

                return optionalActions;
            }
        }

        [XmlIgnore]
        public string Title
        {
            get
            {
                string title = string.Empty;

                if (Solution.CanInstallOnCurrentEnvironment())
                {
                    SolutionFileInfo currSolFileInfo = Solution.GetSolutionFileForCurrentEnvironment();
                    title = string.Format("{0} {1}", ProductName, currSolFileInfo.Version);
                }
                else
                {
                    title = ProductName;
                }

                return title;
            }
        }

        /// <summary>
        /// Sort key used by CompareTo; lower values come first.
        /// </summary>
        public int Sequence { get; set; }
        public List<Guid> ConflictSolutionIds { get; set; }

        #region Implementation of IComparable

        /// <summary>
        /// The argument must be an InstallConfig, and configurations are ordered by ascending
        /// Sequence.
        /// </summary>
        public int CompareTo(object obj)
        {
            InstallConfig config = (InstallConfig)obj;
            return this.Sequence.CompareTo(config.Sequence);
        }
        #endregion

    }
}
