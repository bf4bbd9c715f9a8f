using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// The console's jobs that only its process shows (036 SympholightConsoleFrontend with the core's
    /// SympholightInstance): the second Ctrl+C, autosave, the restore of the last project, the hand-over
    /// of a second launch and the licence level. Each test starts the built console (data root
    /// /mnt/data, fixed ports), with CoreSettings.xml set for the job and put back after; ConsoleRunTests
    /// starts it the same way.
    /// </summary>
    [Collection("Console")]
    public class ConsoleJobTests
    {
        private const int SIGINT = 2;
        internal const string SettingsPath = "/mnt/data/1.0/CoreSettings.xml";
        private const string CurrentShowDirectory = "/mnt/data/1.0/CurrentShow";
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(90);
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// A show of the current model versions, as the console saves one (no migration on loading).
        /// </summary>
        private const string CurrentShow =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<SympholightShow xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"1\" ShowId=\"7d2c0a5e-61b1-4f0e-9a55-1c2b3d4e5f60\">" +
            "<Models>" +
            "<Model xsi:type=\"PersistentSystemModel\" Version=\"7\" BussesLocked=\"false\"><Devices /><BusConnections /></Model>" +
            "<Model xsi:type=\"PersistentWorkflowModel\" Version=\"13\"><Tabs><Tab Id=\"4f86e3f1-8441-4274-b0d7-3fbc2b6b06fc\" Name=\"Tab 1\" /></Tabs><Blocks /><Connections /><SignalFlags /></Model>" +
            "</Models>" +
            "</SympholightShow>";

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);

        [Fact]
        public void Second_Ctrl_C_Ends_At_Once()
        {
            using (var work = new WorkDirectory())
            using (new CoreSettings(autoRestore: false, autoSaveInterval: 0))
            using (var console = ConsoleProcess.Start(work.Path))
            {
                console.AssertSeen("New show created", StartTimeout);

                // Ctrl+C is pressed until the process ends; the one after the first ends it at once.
                var deadline = DateTime.UtcNow + StopTimeout;
                while (!console.Process.WaitForExit(2) && DateTime.UtcNow < deadline)
                    kill(console.Process.Id, SIGINT);

                Assert.True(console.Process.HasExited, "no end after Ctrl+C: " + console.Snapshot());
                console.Process.WaitForExit();
                Assert.Contains("Cancel event received more than once. Directly terminating", console.Snapshot());
                Assert.DoesNotContain("Shutdown complete", console.Snapshot());
                Assert.Equal(128 + SIGINT, console.Process.ExitCode);
            }
        }

        [Fact]
        public void Autosave_Leaves_A_Loaded_Show_Without_Changes_Alone()
        {
            using (var work = new WorkDirectory())
            using (new CoreSettings(autoRestore: false, autoSaveInterval: 1))
            {
                // A show the console saved (SavedShow.lprj, its save id and times taken out). Nothing
                // changes it after loading, so the autosave, which looks every 30 s and saves a dirty
                // show once a minute, must not write it.
                string showPath = Path.Combine(work.Path, "autosave.lprj");
                File.Copy(Path.Combine(FindRepositoryRoot(), "tests", "Core", "SavedShow.lprj"), showPath);
                string original = File.ReadAllText(showPath);
                using (var console = ConsoleProcess.Start(work.Path, showPath))
                {
                    console.AssertSeen("Show '" + showPath + "' loaded.", StartTimeout);

                    // The first look that the interval allows comes 60 s after the start.
                    Assert.False(console.Process.WaitForExit(75000), "the console ended: " + console.Snapshot());

                    Assert.Equal(original, File.ReadAllText(showPath));
                    Assert.Empty(Directory.GetFiles(work.Path, "autosave.lprj_part*"));
                    console.Stop();
                }
            }
        }

        [Fact]
        public void Last_Project_Is_Restored_At_The_Next_Start()
        {
            using (var work = new WorkDirectory())
            using (new CoreSettings(autoRestore: true, autoSaveInterval: 0))
            {
                string showName = "restore_" + Guid.NewGuid().ToString("N") + ".lprj";
                string showPath = work.WriteShow(showName);
                try
                {
                    using (var first = ConsoleProcess.Start(work.Path, showPath))
                    {
                        first.AssertSeen("Show '" + showPath + "' loaded.", StartTimeout);
                        first.Stop();
                    }

                    using (var second = ConsoleProcess.Start(work.Path))
                    {
                        second.AssertSeen("Show '" + Path.Combine(CurrentShowDirectory, showName) + "' loaded.", StartTimeout);
                        second.Stop();
                        Assert.DoesNotContain("New show created", second.Snapshot());
                    }
                }
                finally
                {
                    File.Delete(Path.Combine(CurrentShowDirectory, showName));
                }
            }
        }

        [Fact]
        public void Second_Launch_Hands_Its_File_To_The_Running_Instance()
        {
            using (var work = new WorkDirectory())
            using (new CoreSettings(autoRestore: false, autoSaveInterval: 0))
            using (var running = ConsoleProcess.Start(work.Path))
            {
                running.AssertSeen("New show created", StartTimeout);
                string showPath = work.WriteShow("handed.lprj");

                using (var second = ConsoleProcess.Start(work.Path, showPath))
                {
                    Assert.True(second.Process.WaitForExit((int)StartTimeout.TotalMilliseconds), "second launch did not end: " + second.Snapshot());
                    second.Process.WaitForExit();
                    Assert.Equal(0, second.Process.ExitCode);
                    Assert.Contains("Another instance of e:cue Sympholight is already running. Trying to open the file", second.Snapshot());
                }

                running.AssertSeen("Show '" + showPath + "' loaded.", TimeSpan.FromSeconds(30));
                running.Stop();
            }
        }

        [Fact]
        public void Licence_Level_Is_Logged_And_Unlicensed_Rest_Requests_Are_Refused()
        {
            using (var work = new WorkDirectory())
            using (new CoreSettings(autoRestore: false, autoSaveInterval: 0))
            using (var console = ConsoleProcess.Start(work.Path))
            {
                console.AssertSeen("New show created", StartTimeout);
                Assert.Contains("Sympholight is now running in Trial Mode.", console.Snapshot());

                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    var login = new StringContent("{\"username\":\"admin\",\"password\":\"admin\"}", Encoding.UTF8, "application/json");
                    HttpResponseMessage response = client.PostAsync("http://127.0.0.1:5000/api/auth/login", login).GetAwaiter().GetResult();
                    Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                }
                console.Stop();
            }
        }

        private static string FindRepositoryRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Torverex.sln")))
                    return dir.FullName;
            }
            return null;
        }

        /// <summary>
        /// A directory for the shows of one test; it is also the console's temporary directory, so
        /// its single-instance lock and pipe belong to the test alone.
        /// </summary>
        internal sealed class WorkDirectory : IDisposable
        {
            public WorkDirectory()
            {
                Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "consolejob_" + Guid.NewGuid().ToString("N").Substring(0, 12));
                Directory.CreateDirectory(Path);
            }

            public string Path { get; }

            public string WriteShow(string name)
            {
                string showPath = System.IO.Path.Combine(Path, name);
                File.WriteAllText(showPath, CurrentShow);
                return showPath;
            }

            public void Dispose()
            {
                try { Directory.Delete(Path, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// Sets the restore flag and the autosave interval in CoreSettings.xml and puts the file back
        /// as it was on disposal (after the console, which saves it on ending).
        /// </summary>
        internal sealed class CoreSettings : IDisposable
        {
            private readonly byte[] _original;

            public CoreSettings(bool autoRestore, int autoSaveInterval)
            {
                _original = File.Exists(SettingsPath) ? File.ReadAllBytes(SettingsPath) : null;
                XDocument settings = _original != null
                    ? XDocument.Load(new MemoryStream(_original))
                    : new XDocument(new XElement("SympholightConfiguration"));
                SetElement(settings.Root, "IsAutoRestoreProjectEnabled", autoRestore ? "true" : "false");
                SetElement(settings.Root, "AutoSaveInterval", autoSaveInterval.ToString());
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
                settings.Save(SettingsPath);
            }

            private static void SetElement(XElement root, string name, string value)
            {
                XElement element = root.Element(name);
                if (element == null)
                    root.Add(new XElement(name, value));
                else
                    element.Value = value;
            }

            public void Dispose()
            {
                if (_original != null)
                    File.WriteAllBytes(SettingsPath, _original);
                else
                    File.Delete(SettingsPath);
            }
        }

        /// <summary>
        /// The console program as its own process, its output collected.
        /// </summary>
        internal sealed class ConsoleProcess : IDisposable
        {
            private readonly StringBuilder _output = new StringBuilder();

            private ConsoleProcess(Process process)
            {
                Process = process;
            }

            public Process Process { get; }

            public static ConsoleProcess Start(string workDirectory, params string[] args)
            {
                string consoleAssembly = FindConsoleAssembly();
                Assert.True(consoleAssembly != null && File.Exists(consoleAssembly), "console not built: " + consoleAssembly);
                var startInfo = new ProcessStartInfo("dotnet")
                                {
                                    WorkingDirectory = workDirectory,
                                    RedirectStandardOutput = true,
                                    RedirectStandardError = true,
                                    RedirectStandardInput = true,
                                    UseShellExecute = false
                                };
                startInfo.Environment["TMPDIR"] = workDirectory;
                startInfo.ArgumentList.Add(consoleAssembly);
                foreach (string arg in args)
                    startInfo.ArgumentList.Add(arg);

                var console = new ConsoleProcess(new Process { StartInfo = startInfo });
                DataReceivedEventHandler collect = (s, e) =>
                {
                    if (e.Data != null)
                        lock (console._output)
                            console._output.AppendLine(e.Data);
                };
                console.Process.OutputDataReceived += collect;
                console.Process.ErrorDataReceived += collect;
                console.Process.Start();
                console.Process.BeginOutputReadLine();
                console.Process.BeginErrorReadLine();
                return console;
            }

            public void AssertSeen(string text, TimeSpan timeout)
            {
                var deadline = DateTime.UtcNow + timeout;
                while (!Snapshot().Contains(text) && !Process.HasExited && DateTime.UtcNow < deadline)
                    Thread.Sleep(100);
                Process.WaitForExit(0);
                Assert.True(Snapshot().Contains(text), "not seen '" + text + "': " + Tail());
            }

            /// <summary>
            /// One Ctrl+C: a graceful end with exit code 0.
            /// </summary>
            public void Stop()
            {
                Assert.Equal(0, kill(Process.Id, SIGINT));
                Assert.True(Process.WaitForExit((int)StopTimeout.TotalMilliseconds), "no shutdown after Ctrl+C: " + Tail());
                Process.WaitForExit();
                Assert.True(Process.ExitCode == 0, "exit code " + Process.ExitCode + ": " + Tail());
            }

            public string Snapshot()
            {
                lock (_output)
                    return _output.ToString();
            }

            private string Tail()
            {
                string text = Snapshot();
                return text.Length > 4000 ? text.Substring(text.Length - 4000) : text;
            }

            public void Dispose()
            {
                try
                {
                    if (!Process.HasExited)
                    {
                        Process.Kill(true);
                        Process.WaitForExit(10000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
                Process.Dispose();
            }

            private static string FindConsoleAssembly()
            {
                // tests/bin/<Configuration>/net10.0 -> the console's output of the same configuration.
                string configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent?.Name ?? "Debug";
                string root = FindRepositoryRoot();
                return root == null ? null : Path.Combine(root, "SympholightConsole", "bin", configuration, "net10.0", "SympholightConsole.dll");
            }
        }
    }
}
