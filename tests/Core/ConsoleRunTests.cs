using System;
using System.IO;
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
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(90);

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
            using (var work = new ConsoleJobTests.WorkDirectory())
            using (new ConsoleJobTests.CoreSettings(autoRestore: false, autoSaveInterval: 0))
            {
                DateTime started = DateTime.UtcNow.AddSeconds(-1);
                string[] args = new string[0];
                if (showFile != null)
                {
                    string showPath = Path.Combine(work.Path, showFile);
                    if (showFile == "show.xml")
                        File.WriteAllText(showPath, OldShow);
                    args = new[] { showPath };
                }

                using (var console = ConsoleJobTests.ConsoleProcess.Start(work.Path, args))
                {
                    console.AssertSeen(showRunningText, StartTimeout);
                    console.Stop();

                    Assert.True(File.GetLastWriteTimeUtc(ConsoleJobTests.SettingsPath) >= started, "CoreSettings.xml not saved");
                    Assert.Contains("Cancel event received. Shutting down", console.Snapshot());
                }
            }
        }
    }
}
