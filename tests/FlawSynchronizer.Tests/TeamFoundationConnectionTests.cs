/*
 * Runs the TeamFoundationConnection check against the sandbox's simulated TFS server. The server
 * is described by TfsServer.xml under the sandbox root, and it lists the groups a user must belong
 * to. Each outcome is recognised by the start of the message: an unavailable URL, refused
 * credentials, or a missing group. A user name or URL left out of the answers is taken from the
 * saved settings.
 */
namespace FlawSynchronizer.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Lanbenia.Plugins.TfsPlugins.Service;
    using Xunit;

    /// <summary>
    /// The TFS settings check: connection, then membership of the three required groups.
    /// </summary>
    public class TeamFoundationConnectionTests
    {
        /// <summary>
        /// Builds the three answers the check reads and asks a new service instance, so each call
        /// starts from what is on disk.
        /// </summary>
        private static KeyValuePair<string, bool> Validate(string url, string user, string password)
        {
            var answers = new Dictionary<string, string> { { "ServerUrl", url }, { "TfsUserName", user }, { "TfsPassword", password } };
            return new OnetimeImportService().Validate("TeamFoundationConnection", answers);
        }

        [Fact]
        public void AUserInAllThreeGroupsIsAccepted()
        {
            using (new Sandbox())
            {
                Assert.Equal(new KeyValuePair<string, bool>(string.Empty, true), Validate("http://localhost:8080/tfs", "tfsadmin", "Adm1n!"));
            }
        }

        [Fact]
        public void AWrongPasswordIsUnauthorized()
        {
            using (new Sandbox())
            {
                // Only the start of the message is fixed; any text after it is not checked.
                var result = Validate("http://localhost:8080/tfs", "tfsadmin", "wrong");
                Assert.False(result.Value);
                Assert.StartsWith("Unauthorized user please provide a TFS credentials", result.Key);
            }
        }

        [Fact]
        public void AUserMissingAGroupLacksAdministrativePrivilege()
        {
            using (var sandbox = new Sandbox())
            {
                // This user's failure gives a different message from the wrong-password case, so a
                // missing group is reported apart from bad credentials.
                var result = Validate("http://localhost:8080/tfs", "tfsdev", "Dev1!");
                Assert.False(result.Value);
                Assert.StartsWith("Unable to access TFS Server.", result.Key);

                // A server that lacks one of the groups has no member in it either.
                string serverFile = Path.Combine(sandbox.Root, "TfsServer.xml");
                XDocument server = XDocument.Load(serverFile);
                // First throws if no group name ends with "Service Accounts", so the server file
                // must contain one.
                server.Root.Element("Groups").Elements().First(group => ((string)group.Attribute("Name")).EndsWith("Service Accounts")).Remove();
                server.Save(serverFile);
                // The credentials that passed in the first test now fail, because the removed
                // group cannot contain the user; the edited file is reread on this call.
                result = Validate("http://localhost:8080/tfs", "tfsadmin", "Adm1n!");
                Assert.False(result.Value);
                Assert.StartsWith("Unable to access TFS Server.", result.Key);
            }
        }

        [Fact]
        public void AMissingUserNameOrUrlIsTakenFromTheSavedSettings()
        {
            using (var sandbox = new Sandbox())
            {
                // Building an instance first prepares the file for SaveSettings.
                new OnetimeImportService();
                Assert.True(OnetimeImportService.SaveSettings(Sandbox.ImportSettings("AllFlaws")));
                var passwordOnly = new Dictionary<string, string> { { "TfsPassword", "Adm1n!" } };
                // Only the password is given; the URL and user name come from the saved AllFlaws
                // settings.
                Assert.Equal(new KeyValuePair<string, bool>(string.Empty, true), new OnetimeImportService().Validate("TeamFoundationConnection", passwordOnly));

                // Saved settings without a server URL give no URL to validate.
                File.WriteAllText(sandbox.SettingsFile, "<ApplicationSettings><ApplicationSetting key=\"SettingsAvailable\" value=\"False\" /></ApplicationSettings>");
                Assert.Equal(new KeyValuePair<string, bool>("Invalid URI", false), new OnetimeImportService().Validate("TeamFoundationConnection", passwordOnly));
            }
        }

        [Fact]
        public void AnotherUrlIsNotAvailable()
        {
            using (new Sandbox())
            {
                // The credentials are the accepted ones, so the failure comes from the different
                // port and path alone.
                var result = Validate("http://localhost:8081/other", "tfsadmin", "Adm1n!");
                Assert.False(result.Value);
                Assert.StartsWith("TFS Server is not available.", result.Key);
            }
        }
    }
}
