/*
 * Runs OnetimeImportService's import directly against the sandbox and inspects the work items it
 * writes to the sandbox's TfsServer.xml, keyed by each item's flaw link. Settings come from
 * Sandbox.ImportSettings with one flaw option chosen and, optionally, a threshold. A link such as
 * ":40417:101:::::1:" carries the account id, the application id and the flaw id, which is how the
 * assertions pick out single flaws.
 */
namespace FlawSynchronizer.Tests
{
    using System.IO;
    using System.Linq;
    using Lanbenia.Plugins.TfsPlugins.Service;
    using Xunit;

    /// <summary>
    /// One-time import and re-import of the platform's flaws into TFS work items.
    /// </summary>
    public class ImportTests
    {
        /// <summary>
        /// With no threshold, AllFlaws is the widest option, so every flaw in the platform data
        /// (six of Billing's and two of Ledger's) becomes one work item.
        /// </summary>
        [Fact]
        public void AFirstImportCreatesAWorkItemForEachFlaw()
        {
            using (var sandbox = new Sandbox())
            {
                var descriptions = new OnetimeImportService().ImportFlaws(Sandbox.ImportSettings("AllFlaws"));

                var workItems = sandbox.WorkItemsByFlawLink();
                Assert.Equal(8, descriptions.Count);
                Assert.Equal(8, workItems.Count);
                // Account 40417, application 101 (Billing), flaw 1.
                var sqlInjection = workItems[":40417:101:::::1:"];
                Assert.Equal("Payments", sqlInjection["Project"]);
                Assert.Equal("Lanbenia static - SQL Injection - Application Billing, Build 2.1, Flaw Id 1", sqlInjection["System.Title"]);
                Assert.Equal("Very High", sqlInjection["Microsoft.VSTS.Common.Severity"]);
                Assert.Equal("New", sqlInjection["System.State"]);
                Assert.Equal("Tfs Admin", sqlInjection["System.AssignedTo"]);
                Assert.Equal("security", sqlInjection["Lanbenia.Label"]);
                Assert.Equal("Billing", sqlInjection["Lanbenia.ApplicationName"]);
                // The description is stored as HTML, which is why the CWE id is matched inside
                // markup.
                Assert.StartsWith("<html>", sqlInjection["System.Description"]);
                Assert.Contains("<b>CWE ID: </b><span>89</span>", sqlInjection["System.Description"]);
                Assert.Equal("Billing_2.1_6_1.png", workItems[":40417:101:::::6:"]["Attachments"]);
                Assert.Equal("Ledger", workItems[":40417:102:::::2:"]["Lanbenia.ApplicationName"]);
            }
        }

        /// <summary>
        /// Runs the import three times over the same settings. The second run, on unchanged data,
        /// must report exactly two changes. The third run, after the rescan files replace the
        /// platform data, must report five changes and move the work items' states accordingly.
        /// </summary>
        [Fact]
        public void AReimportFollowsTheFlawsChanges()
        {
            using (var sandbox = new Sandbox())
            {
                var settings = Sandbox.ImportSettings("AllFlaws");
                new OnetimeImportService().ImportFlaws(settings);
                Assert.Equal(2, new OnetimeImportService().ImportFlaws(settings).Count);
                var afterSecond = sandbox.WorkItemsByFlawLink();
                Assert.Equal("Fixed Resolved", State(afterSecond[":40417:101:::::3:"]));
                Assert.Equal("Fixed Won't Fix", State(afterSecond[":40417:102:::::1:"]));
                Assert.Equal("New UnResolved", State(afterSecond[":40417:101:::::6:"]));
                Assert.Contains("Mitigation Proposed", afterSecond[":40417:101:::::6:"]["Microsoft.VSTS.TCM.ReproSteps"]);

                // Overwriting (true) the sandbox's platform files with the rescan copies is what
                // makes the third import see changed flaws.
                foreach (string file in Directory.GetFiles(Path.Combine(sandbox.Root, "PlatformData", "Rescan")))
                {
                    File.Copy(file, Path.Combine(sandbox.Root, "PlatformData", Path.GetFileName(file)), true);
                }

                var messages = new OnetimeImportService().ImportFlaws(settings);
                var workItems = sandbox.WorkItemsByFlawLink();
                Assert.Equal("Fixed Won't Fix", State(workItems[":40417:101:::::1:"]));
                Assert.Contains("Mitigation Accepted", workItems[":40417:101:::::1:"]["Microsoft.VSTS.TCM.ReproSteps"]);
                Assert.Equal("Fixed Resolved", State(workItems[":40417:101:::::2:"]));
                Assert.Equal("Re-Open UnResolved", State(workItems[":40417:101:::::3:"]));
                Assert.Equal("Fixed Cannot Reproduce", State(workItems[":40417:101:::::4:"]));
                Assert.Equal("New UnResolved", State(workItems[":40417:101:::::5:"]));
                Assert.Equal(5, messages.Count);
            }
        }

        /// <summary>
        /// Threshold "7" also makes AllFlawImport "False". Billing's six flaws plus one of Ledger's
        /// two add up to exactly seven, showing the limit counts across applications rather than
        /// per application.
        /// </summary>
        [Fact]
        public void AThresholdLimitsTheFlawsOfAllApplicationsInOneRun()
        {
            using (var sandbox = new Sandbox())
            {
                new OnetimeImportService().ImportFlaws(Sandbox.ImportSettings("AllFlaws", "7"));

                var applications = sandbox.WorkItemsByFlawLink().Values.Select(item => item["Lanbenia.ApplicationName"]).ToList();
                Assert.Equal(7, applications.Count);
                Assert.Equal(6, applications.Count(name => name == "Billing"));
            }
        }

        [Theory]
        [InlineData("AllFlaws", "101:1 101:2 101:3 101:4 101:5 101:6 102:1 102:2")]
        [InlineData("AllFlawsEffectingPolicy", "101:1 101:2 101:5 101:6")]
        [InlineData("AllUnmitigatedFlaws", "101:1 101:2 101:3 101:4 101:5 102:2")]
        [InlineData("AllUnmitigatedFlawsEffectingPolicy", "101:1 101:2 101:5")]
        public void EachFlawOptionSelectsTheFlawsItsRuleNames(string option, string expected)
        {
            using (var sandbox = new Sandbox())
            {
                new OnetimeImportService().ImportFlaws(Sandbox.ImportSettings(option));

                // Reduces each link to "application:flaw". ":40417:101:::::1:" loses its first
                // seven characters to give "101:::::1:", Replace makes that "101:1:", and TrimEnd
                // leaves "101:1".
                var imported = sandbox.WorkItemsByFlawLink().Keys.Select(link => link.Substring(7).Replace(":::::", ":").TrimEnd(':')).OrderBy(link => link);
                Assert.Equal(expected, string.Join(" ", imported));
            }
        }

        /// <summary>
        /// Joins State and Reason, for example "Fixed Resolved", so one assertion checks both
        /// fields.
        /// </summary>
        private static string State(System.Collections.Generic.Dictionary<string, string> workItem)
        {
            return workItem["System.State"] + " " + workItem["System.Reason"];
        }
    }
}
