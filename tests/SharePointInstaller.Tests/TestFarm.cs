using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using ElriFen.SharePointInstaller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharePointInstaller.Tests
{
    /// <summary>
    /// A SharePoint 2010 server for the tests: its registry keys, its running services and a fresh
    /// copy of the sample farm, with the products that a test writes into a folder of its own.
    /// </summary>
    internal static class TestFarm
    {
        internal static readonly Guid ProductId = new Guid("11111111-1111-1111-1111-111111111111");
        internal static readonly Guid RequiredId = new Guid("22222222-2222-2222-2222-222222222222");

        static TestFarm()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
            Environment.SetEnvironmentVariable("RUNNING_SERVICES", "SPAdminV4;SPTimerV4");
            SetSharePoint2010Keys();
        }

        internal static void SetSharePoint2010Keys()
        {
            SetKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0", "SharePoint", "Installed");
            SetKey(@"SOFTWARE\Microsoft\Office Server\14.0", "BuildVersion", "14.0.7015.1000");
        }

        internal static void SetKey(string key, string name, string value)
        {
            using (RegistryKey created = Registry.LocalMachine.CreateSubKey(key))
            {
                created.SetValue(name, value);
            }
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "spi-tests-" + Guid.NewGuid())).FullName;
        }

        /// <summary>
        /// A fresh copy of the sample farm, and a new empty product folder that is returned.
        /// </summary>
        internal static string Reset()
        {
            string folder = NewFolder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"), Path.Combine(folder, "farm.xml"));
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", Path.Combine(folder, "farm.xml"));
            InstallConfiguration.SolutionInstalled = false;
            ConfigManager.Load(folder);
            return folder;
        }

        internal static Guid FeatureOf(Guid solutionId)
        {
            return new Guid(solutionId.ToString().Replace('1', 'f').Replace('2', 'e'));
        }

        /// <summary>
        /// Writes a product's InstallConfig file and its package, with one feature whose title
        /// ends in the version, then loads the folder.
        /// </summary>
        internal static void WriteProduct(string folder, Guid id, int sequence, string version, string fileName = "Product.14.wsp", bool required = false, string scope = "Site")
        {
            File.WriteAllText(Path.Combine(folder, id + ".xml"), string.Format(
                "<InstallConfig><ProductName>Product {0}</ProductName><Sequence>{1}</Sequence><Solution><Id>{0}</Id><RequiredComponent>{2}</RequiredComponent>" +
                "<SolutionFiles><SolutionFile><FileName>{3}</FileName><Version>{4}</Version><SharePointVersionSupported>WSS4 MOSS2010</SharePointVersionSupported></SolutionFile></SolutionFiles>" +
                "<Features><Feature><Id>{5}</Id></Feature></Features></Solution></InstallConfig>",
                id, sequence, required ? "true" : "false", fileName, version, FeatureOf(id)));
            File.WriteAllText(Path.Combine(folder, fileName), string.Format(
                "<Solution SolutionId=\"{0}\" WebApplicationResources=\"true\"><Feature Id=\"{1}\" Scope=\"{2}\" Title=\"Feature {3}\" /></Solution>",
                id, FeatureOf(id), scope, version));
            ConfigManager.Load(folder);
        }

        internal static IList<SPWebApplication> WebApplications
        {
            get { return SPWebService.ContentService.WebApplications; }
        }

        /// <summary>
        /// Runs the chosen action the way the setup window does, until the control has finished.
        /// </summary>
        internal static bool Run(InstallAction action, IList<SPWebApplication> targets = null, bool activate = false)
        {
            InstallOptions options = SetupForm.SelectAction(action, targets ?? new List<SPWebApplication>(), activate);
            InstallProcessControl control = new InstallProcessControl();
            bool finished = false;
            control.Finished += delegate { finished = true; };
            control.Start(options);
            DateTime limit = DateTime.Now.AddSeconds(30);
            while (!finished && DateTime.Now < limit)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(finished);
            ConfigManager.Load(Path.GetDirectoryName(Environment.GetEnvironmentVariable("SHAREPOINT_FARM")));
            return control.Succeeded;
        }
    }
}
