/*
 * Runs single install commands on their own against the sample farm and checks what they leave
 * behind: feature activation and rollback at every scope, version registration, and adding
 * solutions. Product calls TestFarm.Reset, writes one product package at the requested feature
 * scope, and returns ConfigManager.ProductConfig. Commands get a null parent control. Results are
 * read back through the SharePoint classes and, where counts matter, by loading the farm file
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using ElriFen.SharePointInstaller;
using ElriFen.SharePointInstaller.Model;
using Xunit;

namespace SharePointInstaller.Tests
{
    /// <summary>
    /// The install steps on their own, against the sample farm.
    /// </summary>
    public class CommandTests
    {
        private static InstallConfig Product(string scope = "Site")
        {
            string folder = TestFarm.Reset();
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 1, "1.0.1000.0", scope: scope);
            return ConfigManager.ProductConfig;
        }

        /// <summary>
        /// Maps a scope name to every feature collection where a feature of that scope ends up
        /// active. Any name other than Farm, WebApplication or Site is treated as Web, covering
        /// every web of every site.
        /// </summary>
        private static IEnumerable<SPFeatureCollection> Locations(string scope, IList<SPWebApplication> applications)
        {
            switch (scope)
            {
                case "Farm": return new[] { SPFarm.Local.Features };
                case "WebApplication": return applications.Select(a => a.Features);
                case "Site": return applications.SelectMany(a => a.Sites).Select(s => s.Features);
                default: return applications.SelectMany(a => a.Sites).SelectMany(s => s.AllWebs).Select(w => w.Features);
            }
        }

        [Fact]
        public void Features_are_activated_and_deactivated_at_their_scope()
        {
            foreach (string scope in new[] { "Farm", "WebApplication", "Site", "Web" })
            {
                InstallConfig config = Product(scope);
                new AddSolutionCommand(null, config).Execute();
                new CreateDeploymentJobCommand(null, config, null).Execute();
                IList<SPWebApplication> applications = TestFarm.WebApplications;
                Guid feature = TestFarm.FeatureOf(TestFarm.ProductId);
                ActivateFeaturesCommand command = new ActivateFeaturesCommand(null, applications, config.Solution.Features, config);

                // Executing twice checks that activation can be repeated. The second run must
                // still succeed and, as the count below shows, must add no second activation.
                Assert.True(command.Execute());
                Assert.True(command.Execute());
                Assert.All(Locations(scope, TestFarm.WebApplications), features => Assert.NotNull(features[feature]));
                // Counts Feature elements outside Solution elements, which are the activations
                // only. The expected 1, 2, 2 and 4 require the sample farm to hold two web
                // applications, two sites in all and four webs in all.
                Assert.Equal(scope == "Farm" ? 1 : scope == "Web" ? 4 : 2,
                    System.Xml.Linq.XDocument.Load(Environment.GetEnvironmentVariable("SHAREPOINT_FARM")).Descendants("Feature").Count(e => e.Parent.Name != "Solution"));

                // Rollback is also run twice, and both runs must report success.
                Assert.True(command.Rollback());
                Assert.True(command.Rollback());
                Assert.All(Locations(scope, TestFarm.WebApplications), features => Assert.Null(features[feature]));
            }

            // The config and web applications are taken before SHAREPOINT_FARM is cleared, because
            // reading them needs the farm. Afterwards SPFarm.Local is null, and Execute must
            // report that as an InstallException.
            ActivateFeaturesCommand failing = new ActivateFeaturesCommand(null, TestFarm.WebApplications, ConfigManager.ProductConfig.Solution.Features, ConfigManager.ProductConfig);
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", null);
            Assert.Throws<InstallException>(() => failing.Execute());
        }

        [Fact]
        public void The_registered_version_is_read_back_when_no_feature_title_has_one()
        {
            InstallConfig config = Product();
            new AddSolutionCommand(null, config).Execute();
            // With the solution added but no version registered, InstalledVersion reads as 0.0.
            Assert.Equal(new Version(0, 0), config.Solution.InstalledVersion);

            new RegisterVersionNumberCommand(null, config).Execute();
            Assert.Equal(new Version(1, 0, 1000, 0), config.Solution.InstalledVersion);

            new UnregisterVersionNumberCommand(null, config).Execute();
            Assert.Equal(new Version(0, 0), config.Solution.InstalledVersion);
        }

        [Fact]
        public void Adding_a_missing_package_or_a_solution_already_in_the_store_fails()
        {
            InstallConfig config = Product();
            AddSolutionCommand command = new AddSolutionCommand(null, config);
            Assert.True(command.Execute());

            // The second add hits the duplicate-id ArgumentException of the solution store, which
            // Execute wraps in an InstallException.
            InstallException duplicate = Assert.Throws<InstallException>(() => command.Execute());
            Assert.IsType<ArgumentException>(duplicate.InnerException);

            // Rollback takes the solution out first, so the next Execute fails on the missing
            // package file rather than on the duplicate id.
            command.Rollback();
            File.Delete(config.SolutionFilePath.Replace('\\', '/'));
            InstallException missing = Assert.Throws<InstallException>(() => command.Execute());
            Assert.IsType<FileNotFoundException>(missing.InnerException);
            // The failed add must leave no solution in the store.
            Assert.Null(SPFarm.Local.Solutions[TestFarm.ProductId]);
        }
    }
}
