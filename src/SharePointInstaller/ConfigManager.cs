using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.SharePoint.Administration;
using ElriFen.SharePointInstaller.Model;

namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// The product configurations (InstallConfig files) that sit beside the setup, in Sequence order.
    /// </summary>
    public static class ConfigManager
    {
        private static List<InstallConfig> allConfigs = new List<InstallConfig>();

        public static List<InstallConfig> AllConfigs
        {
            get { return allConfigs; }
        }

        /// <summary>
        /// Reads every *.xml file of the folder that holds an InstallConfig; other XML files are
        /// passed over.
        /// </summary>
        public static void Load(string folder)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(InstallConfig));
            List<InstallConfig> configs = new List<InstallConfig>();
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                using (XmlReader reader = XmlReader.Create(file))
                {
                    if (serializer.CanDeserialize(reader))
                    {
                        InstallConfig config = (InstallConfig)serializer.Deserialize(reader);
                        config.FullPath = file;
                        configs.Add(config);
                    }
                }
            }
            configs.Sort();
            allConfigs = configs;
        }

        /// <summary>
        /// The first configuration that is not a required component.
        /// </summary>
        public static InstallConfig ProductConfig
        {
            get { return allConfigs.Find(config => !config.Solution.RequiredComponent); }
        }

        public static bool IsProductInstalled
        {
            get { return ProductConfig.Solution.IsInstalled; }
        }

        /// <summary>
        /// Null when the product's file lists none, which skips SolutionConflictCheck.
        /// </summary>
        public static List<Guid> ConflictSolutionIds
        {
            get
            {
                List<Guid> ids = ProductConfig.ConflictSolutionIds;
                return ids == null || ids.Count == 0 ? null : ids;
            }
        }

        /// <summary>
        /// The web applications, each once, where a solution of any configuration is deployed now.
        /// </summary>
        public static IList<SPWebApplication> GetAllDeployedApplications()
        {
            List<SPWebApplication> applications = new List<SPWebApplication>();
            SPFarm farm = SPFarm.Local;
            foreach (InstallConfig config in allConfigs)
            {
                SPSolution solution = farm.Solutions[config.Solution.Id];
                if (solution == null)
                {
                    continue;
                }
                foreach (SPWebApplication application in solution.DeployedWebApplications)
                {
                    if (!applications.Exists(known => known.Id == application.Id))
                    {
                        applications.Add(application);
                    }
                }
            }
            return applications;
        }
    }
}
