/*
 * Tests for the setup window and its system checks. They run against example product files copied
 * beside a freshly reset test farm. ExampleFolder prepares the folder and loads its
 * configurations. Each test then changes files, registry keys or environment variables, reloads
 * where the configuration changed, and calls RunChecks, which records every check as a question
 * and result pair. The last recorded pair is the check that stopped the run. Tests that change
 * machine-wide state put it back in finally blocks so later tests see the sample farm again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ElriFen.SharePointInstaller;
using ElriFen.SharePointInstaller.Resources;
using Xunit;

namespace SharePointInstaller.Tests
{
    /// <summary>
    /// The start and the system check page, on the example product beside the tests.
    /// </summary>
    public class SetupWindowTests
    {
        /// <summary>
        /// Copies every file of the "example" folder under the test binaries into the folder
        /// TestFarm.Reset returns, then loads it; File.Copy is called without overwrite, so it
        /// throws if a file of the same name is already there.
        /// </summary>
        private static string ExampleFolder()
        {
            string folder = TestFarm.Reset();
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            // Loading must come after the copy, otherwise the example configuration would not be
            // among those read.
            ConfigManager.Load(folder);
            return folder;
        }

        /// <summary>
        /// The callback appends each question and result in the order the checks report them; the
        /// overall outcome is asserted before the caller looks at the lines.
        /// </summary>
        private static List<string[]> RunChecks(bool expected)
        {
            List<string[]> lines = new List<string[]>();
            Assert.Equal(expected, SetupForm.RunChecks((question, result) => lines.Add(new[] { question, result })));
            return lines;
        }

        [Fact]
        public void Start_reads_the_configurations_and_titles_the_window()
        {
            ExampleFolder();
            using (SetupForm form = new SetupForm())
            {
                // The expected title joins the product name, also seen in the install-state text
                // below, with the version from the example configuration.
                Assert.Equal("ElriFen Example Web Parts 1.0.1000.0", form.Text);
            }
        }

        [Fact]
        public void All_checks_pass_for_the_example_on_the_sample_farm()
        {
            ExampleFolder();
            List<string[]> lines = RunChecks(true);

            // Eight checks run on the sample farm; entries 2 and 5 are not inspected here, and
            // entry 6 reports an empty result.
            Assert.Equal(8, lines.Count);
            Assert.Equal(CommonUIStrings.wssCheckOkText, lines[0][1]);
            Assert.Equal(CommonUIStrings.adminRightsCheckOkText, lines[1][1]);
            Assert.Equal(CommonUIStrings.timerServiceCheckOkText, lines[3][1]);
            Assert.Equal("ElriFen Example Web Parts is not installed yet.", lines[4][1]);
            Assert.Equal(string.Empty, lines[6][1]);
            Assert.Equal("1 feature(s) will be installed.", lines[7][1]);
        }

        [Fact]
        public void A_missing_package_stops_at_the_solution_file_check()
        {
            string folder = ExampleFolder();
            // Without the version 14 package, the solution file check is the last one reported,
            // and its text begins with the folder the package was expected in.
            File.Delete(Path.Combine(folder, "ElriFen.Example.14.wsp"));

            List<string[]> lines = RunChecks(false);

            Assert.Equal(CommonUIStrings.solutionFileCheckQuestionText, lines[lines.Count - 1][0]);
            Assert.StartsWith("The solution package " + folder, lines[lines.Count - 1][1]);
        }

        [Fact]
        public void No_configuration_or_no_package_for_this_version_stops_at_its_check()
        {
            // With no configuration files at all, the run stops at the solution check with the
            // no-configuration message.
            TestFarm.Reset();
            List<string[]> lines = RunChecks(false);
            Assert.Equal(new[] { CommonUIStrings.solutionCheckQuestionText, CommonUIStrings.installExceptionConfigurationNoConfig }, lines[lines.Count - 1]);

            string folder = ExampleFolder();
            string config = Path.Combine(folder, "ExampleProduct.xml");
            // Replacing the supported versions leaves no package for the installed SharePoint, so
            // the solution file check fails; the reload is needed because the configuration is
            // read at load time.
            File.WriteAllText(config, File.ReadAllText(config).Replace("WSS4 MOSS2010", "WSS5 MOSS2013"));
            ConfigManager.Load(folder);
            lines = RunChecks(false);
            Assert.Equal(new[] { CommonUIStrings.solutionFileCheckQuestionText, CommonUIStrings.installExceptionConfigurationNoWsp }, lines[lines.Count - 1]);
        }

        [Fact]
        public void A_server_with_only_SharePoint_2019_passes_the_checks()
        {
            string folder = ExampleFolder();
            string config = Path.Combine(folder, "ExampleProduct.xml");
            File.WriteAllText(config, File.ReadAllText(config).Replace("WSS4 MOSS2010", "MOSS2019"));
            ConfigManager.Load(folder);
            // Removing the 14.0 keys and adding an Office Server 16.0 build leaves only the
            // product SupportTests shows as MOSS2019, which the rewritten configuration supports.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0");
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office Server\14.0");
            TestFarm.SetKey(@"SOFTWARE\Microsoft\Office Server\16.0", "BuildVersion", "16.0.10337.12109");
            try
            {
                // This setup reports nine checks, one more than the eight on the sample farm.
                Assert.Equal(9, RunChecks(true).Count);
            }
            finally
            {
                // Restores the 2010 registry keys so later tests again see the farm that Reset
                // provides.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office Server\16.0");
                TestFarm.SetSharePoint2010Keys();
            }
        }

        [Fact]
        public void A_feature_of_another_solution_stops_at_the_features_check()
        {
            string folder = ExampleFolder();
            XDocument farm = XDocument.Load(Path.Combine(folder, "farm.xml"));
            // The new definition is counted as the product's one feature, but its random
            // SolutionId makes it belong to another solution, which fails the features check.
            farm.Root.Add(new XElement("FeatureDefinition", new XAttribute("Id", "8a9b0c1d-2e3f-4a5b-8c6d-7e8f9a0b1c20"),
                new XAttribute("Scope", "Site"), new XAttribute("SolutionId", Guid.NewGuid())));
            farm.Save(Path.Combine(folder, "farm.xml"));

            List<string[]> lines = RunChecks(false);

            Assert.Equal(CommonUIStrings.featuresCheckQuestionText, lines[lines.Count - 1][0]);
            Assert.Equal("Of 1 feature(s): 0 not installed, 0 installed by this solution, 1 installed by another solution, 0 installed by no solution.", lines[lines.Count - 1][1]);
        }

        [Fact]
        public void A_stopped_service_or_a_farm_without_rights_is_an_error()
        {
            ExampleFolder();
            // Only the administration service is listed as running, so the timer service check
            // fails.
            Environment.SetEnvironmentVariable("RUNNING_SERVICES", "SPAdminV4");
            try
            {
                List<string[]> lines = RunChecks(false);
                Assert.Equal(CommonUIStrings.timerServiceCheckErrorText, lines[lines.Count - 1][1]);
            }
            finally
            {
                // Puts back both services the sample farm reports as running.
                Environment.SetEnvironmentVariable("RUNNING_SERVICES", "SPAdminV4;SPTimerV4");
            }

            // Without a farm file, the second check reports the database message instead of the
            // admin-rights result.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", null);
            Assert.Equal(CommonUIStrings.installExceptionDatabase, RunChecks(false)[1][1]);
        }
    }
}
