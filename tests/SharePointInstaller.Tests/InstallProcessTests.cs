/*
 * Runs whole setup jobs through TestFarm.Run on the sample farm and then checks the farm's
 * solutions, feature definitions, activations, property bag and web.config modifications. The jobs
 * covered are install, in-place and renamed upgrade, repair, remove, installing required
 * components, and rollback after a failure. Each test resets the farm and writes one or two
 * product packages with TestFarm.WriteProduct. The install action ConfigManager proposes then
 * depends on what the farm already holds. The helpers re-read SPFarm.Local on every call, so each
 * check sees the farm file as the job left it.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Administration;
using ElriFen.SharePointInstaller;
using ElriFen.SharePointInstaller.CommandFactory;
using Xunit;

namespace SharePointInstaller.Tests
{
    /// <summary>
    /// The setup jobs run through InstallProcessControl on the sample farm.
    /// </summary>
    public class InstallProcessTests
    {
        private static SPSolution Solution(Guid id)
        {
            return SPFarm.Local.Solutions[id];
        }

        private static object RegisteredVersion(Guid id)
        {
            // Reads the property bag entry whose key is built from the solution id. Null means no
            // version is registered.
            return SPFarm.Local.Properties["ElriFenSolution_" + id + "_Version"];
        }

        private static bool ActiveOnSite(SPWebApplication application, Guid id)
        {
            // Only the first site of the application is checked.
            return application.Sites.First().Features[TestFarm.FeatureOf(id)] != null;
        }

        private static string InstallProduct()
        {
            string folder = TestFarm.Reset();
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 1, "1.0.1000.0");
            // Installs to the first web application only, so later checks can confirm the solution
            // stays limited to it.
            Assert.True(TestFarm.Run(InstallAction.Install, TestFarm.WebApplications.Take(1).ToList()));
            return folder;
        }

        [Fact]
        public void Install_adds_deploys_activates_registers_and_authorizes_types()
        {
            string folder = TestFarm.Reset();
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 1, "1.0.1000.0");
            // On a freshly reset farm the default action is Install.
            Assert.Equal(InstallAction.Install, ConfigManager.ProductConfig.DefaultInstallAction);

            Assert.True(TestFarm.Run(InstallAction.Install, TestFarm.WebApplications.Take(1).ToList(), true));

            SPSolution solution = Solution(TestFarm.ProductId);
            Assert.Equal("Product.14.wsp", solution.Name);
            // The solution is deployed to the chosen web application only, and the feature is
            // active only there.
            Assert.Equal(new[] { TestFarm.WebApplications[0].Id }, solution.DeployedWebApplications.Select(a => a.Id));
            Assert.True(ActiveOnSite(TestFarm.WebApplications[0], TestFarm.ProductId));
            Assert.False(ActiveOnSite(TestFarm.WebApplications[1], TestFarm.ProductId));
            Assert.Equal(new Version(1, 0, 1000, 0), RegisteredVersion(TestFarm.ProductId));
            // The authorizedType entry must be among the content service's saved web.config
            // modifications.
            Assert.Contains(SPWebService.ContentService.WebConfigModifications,
                m => m.Value == "<authorizedType Assembly=\"ElriFen.Workflows\" Namespace=\"ElriFen.Workflows.Activities\" TypeName=\"*\" Authorized=\"True\" />");
            // Once installed, Repair and Remove are offered, combined as flags.
            Assert.Equal(InstallAction.Repair | InstallAction.Remove, ConfigManager.ProductConfig.OptionalActions);
        }

        [Fact]
        public void Upgrade_in_place_keeps_the_solution_and_registers_the_new_version()
        {
            string folder = InstallProduct();
            // Writing a higher version over the installed one makes Upgrade the default action.
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 1, "1.1.1000.0");
            Assert.Equal(InstallAction.Upgrade, ConfigManager.ProductConfig.DefaultInstallAction);

            Assert.True(TestFarm.Run(InstallAction.Upgrade));

            Assert.Equal(new Version(1, 1, 1000, 0), ConfigManager.ProductConfig.Solution.InstalledVersion);
            Assert.Equal(new Version(1, 1, 1000, 0), RegisteredVersion(TestFarm.ProductId));
            Assert.Equal(new[] { TestFarm.WebApplications[0].Id }, Solution(TestFarm.ProductId).DeployedWebApplications.Select(a => a.Id));
        }

        [Fact]
        public void Upgrade_of_a_renamed_package_replaces_the_solution_where_it_was_deployed()
        {
            string folder = InstallProduct();
            // The new package has a different file name, so the solution is replaced, yet it must
            // return to the same web application.
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 1, "1.1.1000.0", "Product.v2.14.wsp");

            Assert.True(TestFarm.Run(InstallAction.Upgrade));

            Assert.Equal("Product.v2.14.wsp", Solution(TestFarm.ProductId).Name);
            Assert.Equal(new[] { TestFarm.WebApplications[0].Id }, Solution(TestFarm.ProductId).DeployedWebApplications.Select(a => a.Id));
            Assert.Equal(new Version(1, 1, 1000, 0), ConfigManager.ProductConfig.Solution.InstalledVersion);
        }

        [Fact]
        public void Repair_redeploys_where_it_was_deployed()
        {
            InstallProduct();
            // Retracting directly removes the feature definitions, leaving a broken install for
            // Repair to redeploy.
            SPFarm.Local.Solutions[TestFarm.ProductId].Retract(DateTime.Now);
            Assert.Null(SPFarm.Local.FeatureDefinitions[TestFarm.FeatureOf(TestFarm.ProductId)]);

            Assert.True(TestFarm.Run(InstallAction.Repair));

            Assert.NotNull(SPFarm.Local.FeatureDefinitions[TestFarm.FeatureOf(TestFarm.ProductId)]);
            Assert.True(Solution(TestFarm.ProductId).Deployed);
            // Repair keeps the registered version at 1.0.1000.0.
            Assert.Equal(new Version(1, 0, 1000, 0), RegisteredVersion(TestFarm.ProductId));
        }

        [Fact]
        public void Remove_retracts_removes_and_unregisters_but_leaves_required_components()
        {
            string folder = TestFarm.Reset();
            TestFarm.WriteProduct(folder, TestFarm.RequiredId, 1, "1.0.1000.0", "Required.14.wsp", true);
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 2, "1.0.1000.0");
            // Installs both products so that Remove has a required component alongside the
            // product.
            Assert.True(TestFarm.Run(InstallAction.Install));

            Assert.True(TestFarm.Run(InstallAction.Remove));

            Assert.Null(Solution(TestFarm.ProductId));
            Assert.Null(SPFarm.Local.FeatureDefinitions[TestFarm.FeatureOf(TestFarm.ProductId)]);
            Assert.Null(RegisteredVersion(TestFarm.ProductId));
            // Remove takes out the product but must leave the required component's solution in
            // place.
            Assert.NotNull(Solution(TestFarm.RequiredId));
            // The remove command factory yields no commands for the first of
            // ConfigManager.AllConfigs.
            Assert.Empty(new RemoveSolutionCommandFactory(ConfigManager.AllConfigs[0], null).CreateCommands(null));
        }

        [Fact]
        public void Package_installs_required_components_first_and_everywhere()
        {
            string folder = TestFarm.Reset();
            // The product is written before the required component, yet the farm file must list
            // the required solution first, so install order follows the requirement rather than
            // the writing order.
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 2, "1.0.1000.0");
            TestFarm.WriteProduct(folder, TestFarm.RequiredId, 1, "1.0.1000.0", "Required.14.wsp", true);

            Assert.True(TestFarm.Run(InstallAction.Install, TestFarm.WebApplications.Take(1).ToList()));

            Assert.Equal(new[] { TestFarm.RequiredId, TestFarm.ProductId },
                System.Xml.Linq.XDocument.Load(Path.Combine(folder, "farm.xml")).Root.Elements("Solution").Select(e => (Guid)e.Attribute("Id")));
            // The required solution is deployed to both web applications even though only the
            // first was chosen.
            Assert.Equal(2, Solution(TestFarm.RequiredId).DeployedWebApplications.Count);
            Assert.Single(Solution(TestFarm.ProductId).DeployedWebApplications);
        }

        [Fact]
        public void A_failing_step_rolls_back_the_completed_steps()
        {
            string folder = TestFarm.Reset();
            TestFarm.WriteProduct(folder, TestFarm.RequiredId, 1, "1.0.1000.0", "Required.14.wsp", true);
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 2, "1.0.1000.0");
            // Deleting the product's package makes its add step fail after the required
            // component's steps have already completed.
            File.Delete(Path.Combine(folder, "Product.14.wsp"));

            Assert.False(TestFarm.Run(InstallAction.Install));

            // Rollback must undo the required component's add, deployment and version
            // registration.
            Assert.Null(Solution(TestFarm.RequiredId));
            Assert.Null(SPFarm.Local.FeatureDefinitions[TestFarm.FeatureOf(TestFarm.RequiredId)]);
            Assert.Null(RegisteredVersion(TestFarm.RequiredId));
        }
    }
}
