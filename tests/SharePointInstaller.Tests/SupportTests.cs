/*
 * Tests for detecting SharePoint products from registry keys, loading configuration files in
 * sequence order, and replacing placeholders in texts. Registry keys a test adds are deleted in
 * finally blocks so the reset farm again reports only the 2010 products.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using ElriFen.SharePointInstaller;
using Xunit;

namespace SharePointInstaller.Tests
{
    /// <summary>
    /// The products found in the registry, the configurations and the texts.
    /// </summary>
    public class SupportTests
    {
        [Fact]
        public void SharePointEnvironment_reports_the_products_in_the_registry()
        {
            TestFarm.Reset();
            // The reset farm reports WSS4 and MOSS2010, and the administration service name is
            // SPAdminV4.
            Assert.Equal(SharePointVersion.WSS4 | SharePointVersion.MOSS2010, SharePointEnvironment.ProductVersion);
            Assert.Equal("SPAdminV4", SharePointEnvironment.AdministrationServiceName);
            try
            {
                // A 12.0 key marked Installed adds WSS3, and an Office Server 16.0 build of
                // 16.0.4351.1000 adds MOSS2016; with WSS3 present, the service names switch to
                // SPAdmin and SPTimerV3.
                TestFarm.SetKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0", "SharePoint", "Installed");
                TestFarm.SetKey(@"SOFTWARE\Microsoft\Office Server\16.0", "BuildVersion", "16.0.4351.1000");
                Assert.Equal(SharePointVersion.WSS3 | SharePointVersion.WSS4 | SharePointVersion.MOSS2010 | SharePointVersion.MOSS2016, SharePointEnvironment.ProductVersion);
                Assert.Equal("SPAdmin", SharePointEnvironment.AdministrationServiceName);
                Assert.Equal("SPTimerV3", SharePointEnvironment.TimerServiceName);

                // Build 16.0.10337.12109 reports MOSS2019 instead of MOSS2016, and a 12.0 value of
                // Removed drops WSS3.
                TestFarm.SetKey(@"SOFTWARE\Microsoft\Office Server\16.0", "BuildVersion", "16.0.10337.12109");
                TestFarm.SetKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0", "SharePoint", "Removed");
                Assert.Equal(SharePointVersion.WSS4 | SharePointVersion.MOSS2010 | SharePointVersion.MOSS2019, SharePointEnvironment.ProductVersion);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0");
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office Server\16.0");
            }
        }

        [Fact]
        public void Configurations_are_read_in_sequence_order_and_the_product_is_the_first_optional_one()
        {
            string folder = TestFarm.Reset();
            // Products are written with sequences 5, 3 and 9, and AllConfigs returns them
            // ascending; the one written with the trailing true is skipped, so the product is
            // ProductId at sequence 5 even though sequence 3 comes first.
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 5, "1.0.1000.0");
            TestFarm.WriteProduct(folder, TestFarm.RequiredId, 3, "1.0.1000.0", "Required.14.wsp", true);
            TestFarm.WriteProduct(folder, Guid.NewGuid(), 9, "1.0.1000.0", "Other.14.wsp");

            Assert.Equal(new[] { 3, 5, 9 }, ConfigManager.AllConfigs.Select(c => c.Sequence));
            Assert.Equal(TestFarm.ProductId, ConfigManager.ProductConfig.Solution.Id);
            Assert.True(InstallConfiguration.IsPackage);
            // Loading points SHAREPOINT_FARM at the farm.xml inside the loaded folder.
            Assert.Equal(Path.Combine(folder, "farm.xml"), Environment.GetEnvironmentVariable("SHAREPOINT_FARM"));
        }

        [Fact]
        public void A_product_for_another_SharePoint_version_cannot_be_installed()
        {
            string folder = TestFarm.Reset();
            // The configuration supports only WSS3, while the reset farm has WSS4 and MOSS2010.
            File.WriteAllText(Path.Combine(folder, "old.xml"), "<InstallConfig><ProductName>Old</ProductName><Solution><SolutionFiles><SolutionFile>" +
                "<FileName>Old.12.wsp</FileName><Version>1.0.0.0</Version><SharePointVersionSupported>WSS3</SharePointVersionSupported></SolutionFile></SolutionFiles></Solution></InstallConfig>");
            ConfigManager.Load(folder);

            // Asking for the install action throws, but the title can still be read.
            Assert.Throws<InstallException>(() => ConfigManager.ProductConfig.DefaultInstallAction);
            Assert.Equal("Old", ConfigManager.ProductConfig.Title);
        }

        [Fact]
        public void FormatString_puts_in_the_product_name_and_the_arguments()
        {
            string folder = TestFarm.Reset();
            TestFarm.WriteProduct(folder, TestFarm.ProductId, 1, "1.0.1000.0");

            // {SolutionTitle} becomes "Product " plus the id and {0} becomes the argument; with no
            // arguments, {0} stays as written.
            Assert.Equal("Product " + TestFarm.ProductId + ": 3", InstallConfiguration.FormatString("{SolutionTitle}: {0}", 3));
            Assert.Equal("{0} of Product " + TestFarm.ProductId, InstallConfiguration.FormatString("{0} of {SolutionTitle}"));
        }
    }
}
