using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// Starts the console program (036, SympholightConsoleFrontend.Main, which joins IoC, the path
    /// helper and SympholightInstance) as its own process with no argument, a missing show file (a
    /// new show either way) or an old-version show file (loaded and updated), waits until the show
    /// runs, sends Ctrl+C (SIGINT) and expects a graceful end that saves CoreSettings.xml.
    /// The console's data root is /mnt/data, as the code fixes it.
    /// </summary>
    [Collection("Console")]
    public class ConsoleRunTests
    {
        private const int SIGINT = 2;

        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(90);
        private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(60);

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);

        private static string FindConsoleAssembly()
        {
            // tests/bin/<Configuration>/net10.0 -> the repository root holds Torverex.sln.
            var baseDirectory = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = baseDirectory.Parent?.Name ?? "Debug";
            for (var dir = baseDirectory; dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Torverex.sln")))
                    return Path.Combine(dir.FullName, "036_SympholightConsole", "bin", configuration, "net10.0", "SympholightConsole.dll");
            }
            return null;
        }

        /// <summary>
        /// An old-version show (system 1, content 2, script 1, workflow 1) as the console's first argument.
        /// </summary>
        private const string OldShow =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<SympholightShow xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Version=\"1\" ShowId=\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\">" +
            "<Models>" +
            "<Model xsi:type=\"PersistentSystemModel\" Version=\"1\" BussesLocked=\"false\"><Devices /><BusConnections /></Model>" +
            "<Model xsi:type=\"PersistentContentModel\" Version=\"2\"><ContentObjects /></Model>" +
            "<Model xsi:type=\"PersistentWorkflowModel\" Version=\"1\"><Tabs /><Blocks /><Connections /><SignalFlags /></Model>" +
            "</Models>" +
            "</SympholightShow>";

        [Theory]
        [InlineData(null, "New show created")]
        [InlineData("missing.xml", "New show created")]
        [InlineData("show.xml", "loaded and updated from an older version")]
        public void Console_Starts_A_Show_And_Ctrl_C_Saves_CoreSettings(string showFile, string showRunningText)
        {
            Assert.True(OperatingSystem.IsLinux());
            string consoleAssembly = FindConsoleAssembly();
            Assert.True(consoleAssembly != null && File.Exists(consoleAssembly), "console not built: " + consoleAssembly);

            const string settingsPath = "/mnt/data/1.0/CoreSettings.xml";
            DateTime started = DateTime.UtcNow.AddSeconds(-1);
            var output = new StringBuilder();
            var showRunning = new ManualResetEventSlim(false);
            string workDirectory = Path.Combine(Path.GetTempPath(), "consolerun_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workDirectory);

            var startInfo = new ProcessStartInfo("dotnet")
                            {
                                WorkingDirectory = workDirectory,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                RedirectStandardInput = true,
                                UseShellExecute = false
                            };
            startInfo.ArgumentList.Add(consoleAssembly);
            if (showFile != null)
            {
                string showPath = Path.Combine(workDirectory, showFile);
                if (showFile == "show.xml")
                    File.WriteAllText(showPath, OldShow);
                startInfo.ArgumentList.Add(showPath);
            }

            using (var process = new Process { StartInfo = startInfo })
            {
                DataReceivedEventHandler collect = (s, e) =>
                {
                    if (e.Data == null)
                        return;
                    lock (output)
                        output.AppendLine(e.Data);
                    if (e.Data.Contains(showRunningText))
                        showRunning.Set();
                };
                process.OutputDataReceived += collect;
                process.ErrorDataReceived += collect;
                try
                {
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    var deadline = DateTime.UtcNow + StartTimeout;
                    while (!showRunning.Wait(250) && !process.HasExited && DateTime.UtcNow < deadline)
                    {
                    }
                    bool running = showRunning.IsSet && !process.HasExited;
                    if (!running && process.WaitForExit(10000))
                        process.WaitForExit();
                    Assert.True(running, "no running show (exit " + (process.HasExited ? process.ExitCode.ToString() : "-") + "): " + Snapshot(output));

                    Assert.Equal(0, kill(process.Id, SIGINT));
                    Assert.True(process.WaitForExit((int)StopTimeout.TotalMilliseconds), "no shutdown after Ctrl+C: " + Snapshot(output));
                    process.WaitForExit();

                    Assert.True(process.ExitCode == 0, "exit code " + process.ExitCode + ": " + Snapshot(output));
                    Assert.True(File.GetLastWriteTimeUtc(settingsPath) >= started, "CoreSettings.xml not saved");
                    lock (output)
                        Assert.Contains("Cancel event received. Shutting down", output.ToString());
                }
                finally
                {
                    if (!process.HasExited)
                    {
                        process.Kill(true);
                        process.WaitForExit(10000);
                    }
                    try { Directory.Delete(workDirectory, true); } catch (IOException) { }
                }
            }
        }

        private static string Snapshot(StringBuilder output)
        {
            lock (output)
            {
                string text = output.ToString();
                return text.Length > 4000 ? text.Substring(0, 4000) : text;
            }
        }
    }
}
