/*
 * Drives the built FlawSynchronizer.exe through a pseudo-terminal, waiting for each prompt in turn
 * and typing the answer a user would. Terminal runs the program under util-linux's script so Mono
 * sees a real terminal. A background thread copies everything printed into a shared screen buffer,
 * guarded by a lock on that buffer. Answer searches that buffer only past the previously answered
 * prompt, so each test's Answer calls must follow the exact order of the program's prompts. The
 * tests then check that the program exits and, for the first test, read the saved settings back
 * through OnetimeImportService.
 */
namespace FlawSynchronizer.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using Lanbenia.Plugins.TfsPlugins.Service;
    using Xunit;

    /// <summary>
    /// FlawSynchronizer.exe as a user runs it: under Mono on a terminal (the pseudo-terminal of
    /// util-linux's script), in a sandbox working folder, answering each prompt once it is shown.
    /// </summary>
    public class ConsoleProgramTests
    {
        /// <summary>
        /// Runs the settings dialogue twice: a first round that chooses scheduling, then a second
        /// round that declines it and saves. The test passes only if the second round's No is what
        /// ends up stored.
        /// </summary>
        [Fact]
        public void NoToSchedulingAfterAnEarlierYesIsSavedAsNotScheduled()
        {
            using (var sandbox = new Sandbox())
            using (var terminal = new Terminal(sandbox.Root))
            {
                // The left arrow key (as a terminal in application cursor mode sends it) adds nothing;
                // Backspace, as a terminal sends it (DEL), erases the wrong character before it.
                EnterSettings(terminal, "http://localhost:8080/tfs\u001bODx\u007f", "Custom 1");
                terminal.Answer("Schedule the flaw import? (Yes/No): ", "Yes");
                terminal.Answer("Enter the schedule option (1 to 3): ", "1");
                // The offered save options are only 1 or 2, so 5 is out of range; the Answer calls
                // that follow expect a key press and then the whole settings dialogue again.
                terminal.Answer("Enter the save option (1 or 2): ", "5");
                terminal.Answer("Press any key to continue...", " ");
                EnterSettings(terminal, "http://localhost:8080/tfs", "Custom 1");
                terminal.Answer("Schedule the flaw import? (Yes/No): ", "No");
                terminal.Answer("Enter the save option (1 or 2): ", "2");
                terminal.Answer("Settings saved.", " ");

                // Exits waits at most Patience (30 s) for the process to end.
                Assert.True(terminal.Exits());
                // A fresh service instance reads the settings from the sandbox, so this checks the
                // saved file rather than any in-memory state.
                Assert.Equal("False", new OnetimeImportService().ImportSettings["IsFlawImportScheduled"]);
            }
        }

        /// <summary>
        /// Three failed TFS logins are expected to end the connection prompts with a message. The
        /// settings then entered name a collection field no application has, so an import with save
        /// option 1 finds nothing to do, and the program must still end.
        /// </summary>
        [Fact]
        public void AnImportAfterTheConnectionAttemptsRanOutEndsTheProgram()
        {
            using (var sandbox = new Sandbox())
            using (var terminal = new Terminal(sandbox.Root))
            {
                // Each round uses a wrong password, so each of the three connection attempts
                // fails.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    terminal.Answer("Enter the Team Foundation Server URL: ", "http://localhost:8080/tfs");
                    terminal.Answer("Enter the TFS user name: ", "tfsadmin");
                    terminal.Answer("Enter the TFS password: ", "wrong");
                }

                terminal.Answer("Team Foundation Server connection attempts exceeded.", " ");
                // No application has a "Custom 3" field, so the import has nothing to import.
                EnterSettings(terminal, "http://localhost:8080/tfs", "Custom 3");
                terminal.Answer("Schedule the flaw import? (Yes/No): ", "No");
                terminal.Answer("Enter the save option (1 or 2): ", "1");
                // An empty answer types Enter alone, because Answer appends "\r" to every text
                // except a single space.
                terminal.Answer("No flaws to import or update. Press Enter to continue.", string.Empty);
                terminal.Answer("Press any key to continue...", " ");

                Assert.True(terminal.Exits());
            }
        }

        /// <summary>
        /// Answers the settings prompts in the order the program shows them. The two collection and
        /// project prompts are matched only by the tail of their wording. Credential type 1 is the
        /// one that pairs with a platform user name and password.
        /// </summary>
        private static void EnterSettings(Terminal terminal, string url, string collectionField)
        {
            terminal.Answer("Enter the Team Foundation Server URL: ", url);
            terminal.Answer("Enter the TFS user name: ", "tfsadmin");
            terminal.Answer("Enter the TFS password: ", "Adm1n!");
            terminal.Answer("names the project collection (Custom 1 to Custom 5): ", collectionField);
            terminal.Answer("names the project (Custom 1 to Custom 5): ", "Custom 2");
            terminal.Answer("Enter the credential type (1 or 2): ", "1");
            terminal.Answer("Enter the platform user name: ", "platform.user");
            terminal.Answer("Enter the platform password: ", "Pl@tform1");
            terminal.Answer("Import all flaws? (Yes/No): ", "Yes");
            terminal.Answer("Enter labels for the work items (optional): ", "security");
            terminal.Answer("Enter the flaw import option (1 to 4): ", "1");
        }

        /// <summary>
        /// FlawSynchronizer.exe on a pseudo-terminal. Mono asks the terminal for its cursor
        /// position when it starts, and this answers as a terminal would.
        /// </summary>
        private sealed class Terminal : IDisposable
        {
            /// <summary>
            /// Bounds both the wait for each prompt and the wait for the program to exit.
            /// </summary>
            private static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);
            /// <summary>
            /// Everything the program has printed, escape sequences included. Read appends to it on
            /// its own thread and Screen copies it; both lock on this object.
            /// </summary>
            private readonly StringBuilder screen = new StringBuilder();
            private readonly Process process;
            /// <summary>
            /// Offset in the screen just past the last answered prompt. Because searches start
            /// here, a prompt that is shown again matches its newest copy, not one already
            /// answered.
            /// </summary>
            private int seen;

            public Terminal(string workingFolder)
            {
                string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlawSynchronizer.exe");
                // In script, -q hides script's own messages, -f flushes after each write, -e
                // returns the child's exit status and -c gives the command. The typescript goes to
                // /dev/null. The single quotes keep a program path with spaces as one argument to
                // mono.
                var start = new ProcessStartInfo("script", "-qfec \"mono '" + program + "'\" /dev/null")
                {
                    WorkingDirectory = workingFolder,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                // Gives the program a fixed, known terminal type instead of inheriting whatever
                // the test runner has.
                start.EnvironmentVariables["TERM"] = "xterm";
                this.process = Process.Start(start);
                // Reading starts at once so that Mono's startup cursor query is answered. As a
                // background thread, it cannot keep the test process alive.
                new Thread(this.Read) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Waits for the prompt after the last one answered, then types the text and Enter
            /// (a single space is typed alone, as the key that a "press any key" wants).
            /// </summary>
            public void Answer(string prompt, string text)
            {
                var watch = Stopwatch.StartNew();
                int index;
                // Polls every 50 ms with an ordinal search, so matching does not depend on
                // culture.
                while ((index = this.Screen().IndexOf(prompt, this.seen, StringComparison.Ordinal)) < 0)
                {
                    // On timeout the failure shows only the output since the last answered prompt.
                    Assert.True(watch.Elapsed < Patience, "No \"" + prompt + "\" on the screen:\n" + this.Screen().Substring(this.seen));
                    Thread.Sleep(50);
                }

                // For example, a 36-character prompt found at index 200 sets seen to 236.
                this.seen = index + prompt.Length;
                // A terminal sends Enter as a carriage return; a single space is the lone key a
                // "press any key" prompt wants.
                this.Type(text == " " ? text : text + "\r");
            }

            public bool Exits()
            {
                return this.process.WaitForExit((int)Patience.TotalMilliseconds);
            }

            public void Dispose()
            {
                // Kills a program that is still waiting, so a failed test does not leave it
                // running.
                if (!this.process.HasExited)
                {
                    this.process.Kill();
                }
            }

            private string Screen()
            {
                // Returns a snapshot, so the caller can search it while Read keeps appending.
                lock (this.screen)
                {
                    return this.screen.ToString();
                }
            }

            private void Type(string keys)
            {
                this.process.StandardInput.Write(keys);
                // Flush makes the keys reach the program now, not when the writer's buffer fills.
                this.process.StandardInput.Flush();
            }

            private void Read()
            {
                var buffer = new char[4096];
                int count;
                // Read returns 0 only at the end of the stream, that is, once script closes its
                // output.
                while ((count = this.process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (this.screen)
                    {
                        this.screen.Append(buffer, 0, count);
                    }

                    // ESC [ 6 n is the ANSI request for the cursor position; the reply ESC [ 1 ; 1
                    // R reports row 1, column 1, as a terminal would.
                    if (new string(buffer, 0, count).Contains("\u001b[6n"))
                    {
                        this.Type("\u001b[1;1R");
                    }
                }
            }
        }
    }
}
