/*
 * Checks that settings saved through OnetimeImportService reach the sandboxed settings file
 * encrypted and are read back by a new service. It also checks the rules Validate applies to
 * single answers. Each new service reads the settings from disk, so the save tests build a fresh
 * instance to see what was written. SaveSettings is only called after one instance has been built.
 */
namespace FlawSynchronizer.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using Lanbenia.Plugins.TfsPlugins.Service;
    using Xunit;

    /// <summary>
    /// Saved settings and the rules by which FlawSynchronizer validates its answers.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsAreEncryptedOnDiskAndReadBackByANewService()
        {
            using (var sandbox = new Sandbox())
            {
                // A new service reads the file before anything is saved: SettingsAvailable is
                // "False", and afterwards the file already holds an EncryptedData element.
                Assert.Equal("False", new OnetimeImportService().ImportSettings["SettingsAvailable"]);
                Assert.Contains("<EncryptedData", File.ReadAllText(sandbox.SettingsFile));

                Assert.True(OnetimeImportService.SaveSettings(Sandbox.ImportSettings("AllFlaws")));

                // The user name must not appear readable in the file, though the same value comes
                // back decrypted below.
                string onDisk = File.ReadAllText(sandbox.SettingsFile);
                Assert.Contains("<EncryptedData", onDisk);
                Assert.DoesNotContain("tfsadmin", onDisk);
                // A fresh instance rereads the file, so these values come from disk, not from
                // memory; all of them come back as strings, even the attempt count.
                IDictionary<string, object> saved = new OnetimeImportService().ImportSettings;
                Assert.Equal("True", saved["SettingsAvailable"]);
                Assert.Equal("tfsadmin", saved["TfsUserName"]);
                Assert.Equal("3", saved["ConnectionAttempts"]);
            }
        }

        [Fact]
        public void SettingsWithAKeyTheFileLacksAreNotSaved()
        {
            using (new Sandbox())
            {
                // The first read encrypts the settings file, as SaveSettings needs.
                new OnetimeImportService();
                var settings = Sandbox.ImportSettings("AllFlaws");
                settings.Add("NoSuchSetting", "x");

                // One key the file lacks fails the whole save.
                Assert.False(OnetimeImportService.SaveSettings(settings));
                // The user name is still empty, so none of the other keys were written either.
                Assert.Equal(string.Empty, new OnetimeImportService().ImportSettings["TfsUserName"]);
            }
        }

        [Fact]
        public void ThresholdMustBeAPositiveWholeNumber()
        {
            var service = new OnetimeImportService();
            // Validate returns the message as Key and the verdict as Value; a valid answer carries
            // an empty message.
            Assert.Equal(new KeyValuePair<string, bool>(string.Empty, true), service.Validate("Threshold", "5"));
            // Zero is refused with the same message as a non-number, so only values above zero
            // pass.
            Assert.Equal(new KeyValuePair<string, bool>("Enter Integer Value", false), service.Validate("Threshold", "0"));
            Assert.Equal(new KeyValuePair<string, bool>("Enter Integer Value", false), service.Validate("Threshold", "five"));
        }

        [Theory]
        [InlineData("DefaultProjectCollection")]
        [InlineData("DefaultProject")]
        public void CustomFieldNamesAreCustom1ToCustom5(string key)
        {
            var service = new OnetimeImportService();
            // This overload finds the answer under the same key; "Custom 5" passes, while "Custom
            // 6" and an empty answer fail.
            Assert.True(service.Validate(key, new Dictionary<string, string> { { key, "Custom 5" } }).Value);
            Assert.False(service.Validate(key, new Dictionary<string, string> { { key, "Custom 6" } }).Value);
            Assert.False(service.Validate(key, new Dictionary<string, string> { { key, string.Empty } }).Value);
        }

        [Theory]
        [InlineData("DefaultAllFlawImport")]
        [InlineData("DefaultScheduleImport")]
        public void ConfirmationsAreYesOrNo(string key)
        {
            var service = new OnetimeImportService();
            // Case does not matter: "yes" and "NO" both pass.
            Assert.True(service.Validate(key, "yes").Value);
            Assert.True(service.Validate(key, "NO").Value);
            Assert.Equal(new KeyValuePair<string, bool>("No response received from the server", false), service.Validate(key, "maybe"));
        }

        [Fact]
        public void AnUnknownKeyIsNotValid()
        {
            // An unknown key gives an empty message like a valid answer, so only Value tells the
            // two apart.
            Assert.Equal(new KeyValuePair<string, bool>(string.Empty, false), new OnetimeImportService().Validate("Colour", "blue"));
        }
    }
}
