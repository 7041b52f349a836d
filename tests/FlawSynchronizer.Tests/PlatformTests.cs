/*
 * Calls the service's settings check and LanbeniaApiWrapper directly, each inside a Sandbox so
 * that they work on the sandbox's copies of the settings and platform data. The tests cover
 * credential validation, the account's applications and builds, and one detailed report taken from
 * fetch to XML file to parsed DetailedReport.
 */
namespace FlawSynchronizer.Tests
{
    using System.IO;
    using System.Linq;
    using System.Text;
    using Lanbenia.Plugins.TfsPlugins.Common;
    using Lanbenia.Plugins.TfsPlugins.Components;
    using Lanbenia.Plugins.TfsPlugins.Components.Data;
    using Lanbenia.Plugins.TfsPlugins.Service;
    using Xunit;

    /// <summary>
    /// The platform settings check, and the platform's app builds and detailed reports as the
    /// import reads them.
    /// </summary>
    public class PlatformTests
    {
        /// <summary>
        /// Builds the answers under the same keys the saved import settings use. The result carries
        /// the message in Key and the verdict in Value.
        /// </summary>
        private static System.Collections.Generic.KeyValuePair<string, bool> Validate(string type, string user, string password)
        {
            var answers = new System.Collections.Generic.Dictionary<string, string> { { "PlatformUsername", user }, { "PlatformPassword", password }, { "ApiCredentialType", type } };
            return new OnetimeImportService().Validate("PlatformConnection", answers);
        }

        [Fact]
        public void UserAndApiCredentialsAreAcceptedAndWrongOnesAreUnauthorized()
        {
            using (new Sandbox())
            {
                // Type 1 takes a platform user name and password; type 2 takes an API id and key.
                Assert.True(Validate("1", "platform.user", "Pl@tform1").Value);
                Assert.True(Validate("2", "3f2a9c1e", "9b8c7d6e5f4a").Value);
                // The valid API pair from the line above is rejected when it is sent as credential
                // type 1, so the type decides how the pair is checked.
                var wrong = Validate("1", "3f2a9c1e", "9b8c7d6e5f4a");
                Assert.False(wrong.Value);
                Assert.StartsWith("Unauthorized Lanbenia user", wrong.Key);
            }
        }

        [Fact]
        public void AppBuildsHoldTheAccountAndOnlyApplicationsWithTwoCustomFields()
        {
            using (new Sandbox())
            {
                AppBuilds appBuilds = new LanbeniaApiWrapper("platform.user", "Pl@tform1", false).RetrieveAppBuilds();

                Assert.Equal(40417, appBuilds.AccountId);
                Assert.Equal(new[] { "Billing", "Ledger" }, appBuilds.Applications.Select(app => app.ApplicationName));
                Application billing = appBuilds.Applications[0];
                Assert.Equal(101, billing.ApplicationId);
                Assert.Equal(new[] { 9001, 9002 }, billing.Builds.Select(build => build.BuildId));
                Assert.True(billing.Builds[1].ResultsReady);
                // Custom 2 is the field the import settings name as the project, which is why
                // Billing's work items go to "Payments" in the import tests.
                Assert.Equal("Payments", billing.CustomFields.Single(field => field.Name == "Custom 2").Value);
            }
        }

        [Fact]
        public void ADetailedReportIsFetchedWrittenAndReadBackWithAllItsParts()
        {
            using (new Sandbox())
            {
                string xml = new LanbeniaApiWrapper("platform.user", "Pl@tform1", false).RetrieveDetailedReport("9002");
                // The file written here must exist before RetrieveDetailReport can read it back,
                // so the order of these three steps matters.
                string fileName = FileUtility.BuildFileName("101", "9002");
                FileUtility.WriteXmlToFile(new MemoryStream(Encoding.UTF8.GetBytes(xml)), fileName);
                DetailedReport report = LanbeniaApiWrapper.RetrieveDetailReport(fileName);

                Assert.Equal("Billing", report.ApplicationName);
                // Sorting by rank (Static 0, Dynamic 1, anything else 2) makes the check
                // independent of the order in the report. It expects four static flaws, one
                // dynamic and one manual.
                Assert.Equal(new[] { "Static", "Static", "Static", "Static", "Dynamic", "Manual" }, report.Flaws.Select(flaw => flaw.AnalysisType).OrderBy(type => type == "Static" ? 0 : type == "Dynamic" ? 1 : 2));
                Flaw sqlInjection = report.Flaws.Single(flaw => flaw.FlawId == 1);
                Assert.Equal(5, sqlInjection.Severity);
                Assert.Equal("89", sqlInjection.CommonWeaknessEnumerationId);
                Assert.False(string.IsNullOrEmpty(sqlInjection.FileName) || string.IsNullOrEmpty(sqlInjection.LineNumber));
                Assert.Equal("Not Mitigated", sqlInjection.MitigationStatusDescription);
                Assert.NotNull(report.Flaws.Single(flaw => flaw.AnalysisType == "Dynamic").Url);
                Flaw manual = report.Flaws.Single(flaw => flaw.AnalysisType == "Manual");
                Assert.Equal("proposed", manual.MitigationStatus);
                Assert.Equal("Dana Lee", manual.Mitigations.Single().User);
                Assert.Equal("png", manual.Attachments.Single().AttachmentFormat);
                Assert.NotNull(FileUtility.ProcessAttachment(manual.Attachments.Single().AttachmentData));
                // Every flaw's numeric CategoryId, as a string, must match some severity category
                // in the same report.
                Assert.All(report.Flaws, flaw => Assert.Contains(report.SeverityCategories, category => category.CategoryId == flaw.CategoryId.ToString()));
            }
        }
    }
}
