using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.SharePoint.Administration;
using ElriFen.SharePointInstaller.Model;

namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// The product's settings as the checks read them: ProductConfig's values and the setup's
    /// .config file.
    /// </summary>
    public static class InstallConfiguration
    {
        /// <summary>
        /// Puts the product name in place of {SolutionTitle}, then formats with the arguments when
        /// there are any.
        /// </summary>
        public static string FormatString(string text, params object[] args)
        {
            string result = text.Replace("{SolutionTitle}", ConfigManager.ProductConfig.ProductName);
            return args == null || args.Length == 0 ? result : string.Format(result, args);
        }

        public static string SolutionFile
        {
            get
            {
                InstallConfig product = ConfigManager.ProductConfig;
                return product == null || product.Solution.GetSolutionFileForCurrentEnvironment() == null ? null : product.SolutionFilePath;
            }
        }

        public static Guid SolutionId
        {
            get { return ConfigManager.ProductConfig.Solution.Id; }
        }

        public static List<Guid?> FeatureId
        {
            get
            {
                List<FeatureInfo> features = ConfigManager.ProductConfig.Solution.Features;
                return features == null || features.Count == 0 ? null : features.ConvertAll(feature => (Guid?)feature.Id);
            }
        }

        public static bool IsPackage
        {
            get { return ConfigManager.AllConfigs.Count > 1; }
        }

        public static bool SolutionInstalled { get; set; }

        /// <summary>
        /// True when a solution listed in the appSettings key ObsoletedSolutionIds (ids separated
        /// by ;) is in the farm's solution store.
        /// </summary>
        public static bool ObsoletedSolutionInstalled
        {
            get
            {
                string ids = ConfigurationManager.AppSettings["ObsoletedSolutionIds"];
                if (string.IsNullOrEmpty(ids))
                {
                    return false;
                }
                SPFarm farm = SPFarm.Local;
                foreach (string id in ids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (farm.Solutions[new Guid(id.Trim())] != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
