using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlawSynchronizer.Tests
{
    using System;
    using System.IO;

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
