using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlawSynchronizer.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A fresh working folder holding copies of the shipped settings file and the stand-ins' data,
    /// made the current directory for one test, as the program's output folder is for a user.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        private readonly string previous = Environment.CurrentDirectory;

        public Sandbox()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "flawsync-" + Guid.NewGuid().ToString("N"));
            string shipped = AppDomain.CurrentDomain.BaseDirectory;
            CopyFolder(Path.Combine(shipped, "Lanbenia"), Path.Combine(this.Root, "Lanbenia"));
            CopyFolder(Path.Combine(shipped, "PlatformData"), Path.Combine(this.Root, "PlatformData"));
            File.Copy(Path.Combine(shipped, "TfsServer.xml"), Path.Combine(this.Root, "TfsServer.xml"));
            Environment.CurrentDirectory = this.Root;
        }

        public string Root { get; }

        public string SettingsFile => Path.Combine(this.Root, "Lanbenia", "Lanbenia TFS Flaw Synchronizer", "ApplicationSettings.xml");

        /// <summary>
        /// Import settings as FlawSynchronizer saves them: one flaw option, all flaws or a threshold.
        /// </summary>
        public static Dictionary<string, object> ImportSettings(string flawOption, string threshold = "")
        {
            var settings = new Dictionary<string, object>
            {
                { "SettingsAvailable", "True" },
                { "ServerUrl", "http://localhost:8080/tfs" },
                { "DefaultProjectCollection", "Custom 1" },
                { "ApiCredentialType", "1" },
                { "PlatformUsername", "platform.user" },
                { "PlatformPassword", "Pl@tform1" },
                { "ThresholdNumber", threshold },
                { "DefaultProject", "Custom 2" },
                { "TfsUserName", "tfsadmin" },
                { "TfsPassword", "Adm1n!" },
                { "UserSpecifiedLabels", "security" },
                { "AllFlawImport", string.IsNullOrEmpty(threshold).ToString() },
                { "SchedulerTimeSpan", "1" },
                { "IsFlawImportScheduled", "False" }
            };
            foreach (string option in new[] { "AllFlaws", "AllFlawsEffectingPolicy", "AllUnmitigatedFlaws", "AllUnmitigatedFlawsEffectingPolicy" })
            {
                settings.Add(option, (option == flawOption).ToString());
            }

            return settings;
        }

        /// <summary>
        /// The work items in the TFS stand-in's file, each as its fields by reference name, with
        /// its project under "Project" and its attachments' names under "Attachments".
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> WorkItemsByFlawLink()
        {
            return XDocument.Load(Path.Combine(this.Root, "TfsServer.xml")).Descendants("WorkItem").Select(item =>
            {
                var fields = item.Elements("Field").ToDictionary(field => (string)field.Attribute("Ref"), field => field.Value);
                fields["Project"] = (string)item.Attribute("Project");
                fields["Attachments"] = string.Join(",", item.Elements("Attachment").Select(a => (string)a.Attribute("Name")));
                return fields;
            }).ToDictionary(fields => fields["Lanbenia.FlawLink"]);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = this.previous;
            Directory.Delete(this.Root, true);
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }

            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }
    }
}
