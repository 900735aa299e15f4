/*
 * Tests for the timer job helper and the commands that add and remove authorized types as
 * web.config modifications. Both depend on the TimerService element of the farm file named by
 * SHAREPOINT_FARM. SetTimerService rewrites that element between steps, so each assertion sees a
 * different number of timer instances and a different job state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using ElriFen.SharePointInstaller;
using ElriFen.SolutionInstaller;
using ElriFen.SolutionInstaller.WebConfigModification;
using Xunit;

namespace SharePointInstaller.Tests
{
    /// <summary>
    /// The timer job helper and the web.config modifications.
    /// </summary>
    public class SolutionInstallerTests
    {
        private const string JobTitle = "Microsoft SharePoint Foundation Web.Config Update";

        /// <summary>
        /// Sets the instance count and removes every Job before optionally adding one, so the farm
        /// never holds more than one job with this title.
        /// </summary>
        private static void SetTimerService(int instances, bool jobDefined, bool jobRunning)
        {
            string file = Environment.GetEnvironmentVariable("SHAREPOINT_FARM");
            XDocument farm = XDocument.Load(file);
            XElement timer = farm.Root.Element("TimerService");
            timer.SetAttributeValue("Instances", instances);
            timer.Elements("Job").Remove();
            if (jobDefined)
            {
                timer.Add(new XElement("Job", new XAttribute("Title", JobTitle), new XAttribute("Running", jobRunning)));
            }
            farm.Save(file);
        }

        [Fact]
        public void Timer_jobs_are_found_by_title_and_waited_for()
        {
            TestFarm.Reset();
            SetTimerService(1, true, false);
            // The upper-case title is still found, so the lookup ignores case.
            Assert.True(SharePointTimerJobHelper.IsJobDefined(SPFarm.Local, JobTitle.ToUpperInvariant()));
            Assert.False(SharePointTimerJobHelper.IsJobRunning(SPFarm.Local, JobTitle));
            Stopwatch watch = Stopwatch.StartNew();
            // While the job stays defined, a wait of 1 lasts at least 900 ms.
            SharePointTimerJobHelper.WaitForOnetimeJobToFinish(SPFarm.Local, JobTitle, 1);
            Assert.True(watch.ElapsedMilliseconds >= 900);

            SetTimerService(1, true, true);
            Assert.True(SharePointTimerJobHelper.IsJobRunning(SPFarm.Local, JobTitle));
            SetTimerService(1, false, false);
            watch.Restart();
            // Once the job is gone, even a wait of 10 returns in under 400 ms.
            SharePointTimerJobHelper.WaitForOnetimeJobToFinish(SPFarm.Local, JobTitle, 10);
            Assert.True(watch.ElapsedMilliseconds < 400);
            // An empty job title is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => SharePointTimerJobHelper.WaitForOnetimeJobToFinish(SPFarm.Local, string.Empty, 1));
        }

        [Fact]
        public void Authorized_types_are_read_added_and_removed_through_the_web_service()
        {
            TestFarm.Reset();
            XmlDocument section = new XmlDocument();
            section.LoadXml("<authorizedTypes><authorizedType Assembly=\"A\" Namespace=\"N\" TypeName=\"T\" /><authorizedType Assembly=\"A\" Namespace=\"M\" TypeName=\"*\" /></authorizedTypes>");
            // The handler is called with a null parent and context and builds the items from the
            // section element, keeping document order: N, then M.
            SPBAuthorizedTypes types = (SPBAuthorizedTypes)new SPBAuthorizedTypesHandler().Create(null, null, section.DocumentElement);
            Assert.Equal(new[] { "N", "M" }, types.Items.Select(t => t.NameSpace));

            AddAuthorizedTypesCommand command = new AddAuthorizedTypesCommand(null, TestFarm.WebApplications, types);
            Assert.True(command.Execute());
            SPWebConfigModification modification = SPWebService.ContentService.WebConfigModifications.First();
            // The name selects the entry by its three attributes plus Authorized='True'; the path
            // points into the workflow compiler's authorizedTypes section.
            Assert.Equal("authorizedType[@Assembly='A'][@Namespace='N'][@TypeName='T'][@Authorized='True']", modification.Name);
            Assert.Equal("configuration/System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes", modification.Path);
            // One modification per authorized type, so the two entries give two.
            Assert.Equal(2, SPWebService.ContentService.WebConfigModifications.Count);

            Assert.True(command.Rollback());
            Assert.Empty(SPWebService.ContentService.WebConfigModifications);

            // With two timer service instances, Execute returns false and adds no modification.
            SetTimerService(2, true, false);
            Assert.False(command.Execute());
            Assert.Empty(SPWebService.ContentService.WebConfigModifications);
        }
    }
}
