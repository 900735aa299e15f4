/*
 * Describes a solution package and reads its state from the local SharePoint farm. A solution
 * counts as installed when its id is in the farm's solution collection. The installed version
 * comes from a version number at the end of a feature title, else from a farm property, else it
 * defaults to 0.0. Solution files are matched to the current SharePoint version through bit flags,
 * both to pick a file and to decide whether the environment is covered.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.SharePoint.Administration;

namespace ElriFen.SharePointInstaller.Model
{
    [Serializable]
    public class SolutionInfo
    {

        public Guid Id { get; set; }

        [XmlArray("SolutionFiles")]
        [XmlArrayItem("SolutionFile")]
        public List<SolutionFileInfo> SolutionFiles { get; set; }
		
        /// <summary>
        /// When set, install deploys to every web application, removal builds no commands, and the
        /// default action for an installed copy is Nothing instead of Repair.
        /// </summary>
        public bool RequiredComponent { get; set; }
		
        // Compatible product version
        public string CompatibleVersion { get; set; }

        [XmlArray("Features")]
        [XmlArrayItem("Feature")]
        public List<FeatureInfo> Features { get; set; }
		
        #region Readonly members (all non-persistent)
        [XmlIgnore]
        public bool IsInstalled
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                // An empty id is never looked up and counts as not installed.
                if (Id == Guid.Empty)
                    return false;
                else
                    return farm.Solutions[this.Id] != null;
            }
        }

        [XmlIgnore]
        public SharePointVersion SharePointVersionsSupported
        {
            get
            {
                // ORs together the flags of all files, so files for WSS4 (0x4) and MOSS2010 (0x8)
                // give 0xC. With no files the result is Unknown.
                SharePointVersion versions = SharePointVersion.Unknown;
                if (SolutionFiles != null)
                {
                    foreach (SolutionFileInfo solutionFile in SolutionFiles)
                    {
                        versions |= solutionFile.SharePointVersionSupported;
                    }
                }
                return versions;
            }
        }

        public bool IsCompatible()
        {
            bool isCompatible = false;

            // When no compatible version is set, any installed version is accepted.
            if (string.IsNullOrEmpty(CompatibleVersion))
            {
                isCompatible = true;
            }
            else
            {
                Version productVersion = new Version(CompatibleVersion);
                isCompatible = InstalledVersion.Major == 0 || InstalledVersion >= productVersion;
            }

            return isCompatible;
        }

        /// <summary>
        /// The key of the farm property bag entry that holds the registered version.
        /// </summary>
        [XmlIgnore]
        public string VersionKeyName
        {
            // Puts the id, in its default hyphenated Guid form, into the key, so each solution
            // gets its own entry.
            get { return string.Format("ElriFenSolution_{0}_Version", Id.ToString()); }
        }

        [XmlIgnore]
        public Version InstalledVersion
        {
            get
            {
                Version version = null;
                if (IsInstalled)
                {
                    try
                    {
                        SPFarm farm = SPFarm.Local;
                        string versionKeyName = VersionKeyName;
                        // The first feature whose title in the current UI culture ends with a
                        // four-part version wins; a title such as "Tools 2.1.1234.5" gives
                        // 2.1.1234.5.
                        foreach (FeatureInfo featureInfo in Features)
                        {
                            if (farm.FeatureDefinitions[featureInfo.Id] != null)
                            {
                                SPFeatureDefinition featureDefinition = farm.FeatureDefinitions[featureInfo.Id];
                                string featureTitle = featureDefinition.GetTitle(System.Globalization.CultureInfo.CurrentUICulture);
                                if (!string.IsNullOrEmpty(featureTitle))
                                {
                                    // The pattern is anchored at the end of the title and allows
                                    // spaces around the number. It needs a major and minor part of
                                    // one or two digits each and a build of three or four digits.
                                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@" *\d{1,2}\.\d{1,2}\.\d{3,4}\.\d+ *$", System.Text.RegularExpressions.RegexOptions.RightToLeft);
                                    System.Text.RegularExpressions.Match match = reg.Match(featureTitle);
                                    if(match.Success)
                                    {
                                        version = new Version(match.Value);
                                        break;
                                    }
                                }
                            }
                        }
                        if (version == null)
                        {
                            // Still could not find the installed version, try to find it in SPPersistedObject properties other information
                            if (farm.Properties[versionKeyName] != null)
                            {
                                // The property bag entry is used only if it holds a Version
                                // object; a value of any other type gives null.
                                version = farm.Properties[versionKeyName] as Version;
                            }
                        }
                    }
                    catch (NullReferenceException exception)
                    {
                        // Failed to access the content database - incorrect configuration or the user has insufficient rights.
                        throw new InstallException(Resources.CommonUIStrings.installExceptionDatabase, exception);
                    }
                    catch(System.Data.SqlClient.SqlException exception)
                    {
                        // SQL failures are thrown again as an InstallException that carries the
                        // same message.
                        throw new InstallException(exception.Message, exception);
                    }
                }
                if (version == null)
                {
                    // A solution that is not installed, or whose version cannot be read, gives
                    // 0.0; callers treat its major part of 0 as unknown.
                    version = new Version();
                }
                return version;
            }
        }
        #endregion

        public SolutionFileInfo GetSolutionFileForCurrentEnvironment()
        {
            SolutionFileInfo result = null;

            if (SolutionFiles != null)
            {
                // Picks the first file that shares any flag with the current product version; the
                // result is null when the list is null or no file overlaps.
                result = SolutionFiles.Find(solutionFile => (solutionFile.SharePointVersionSupported & SharePointEnvironment.ProductVersion) != 0);
            }

            return result;
        }

        public bool CanInstallOnCurrentEnvironment()
        {
            // The union of file flags must cover every bit of the current product version. An
            // Unknown (0) product version never passes.
            SharePointVersion current = SharePointEnvironment.ProductVersion;
            // For example, on MOSS2010 (0x8), files for WSS4 and MOSS2010 give 0xC, and 0xC & 0x8
            // equals 0x8, so installation is allowed.
            return current != SharePointVersion.Unknown && (SharePointVersionsSupported & current) == current;
        }
    }

}
