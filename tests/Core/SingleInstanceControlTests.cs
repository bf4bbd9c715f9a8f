using System;
using System.IO;
using System.Linq;
using System.Threading;
using SympholightCore.AppConfiguration;
using Xunit;

namespace Torverex.Tests.Core
{
    public class SingleInstanceControlTests
    {
        [Fact]
        public void Second_Launch_Hands_Its_File_To_The_Running_Instance()
        {
            string key = "CoreTest" + Guid.NewGuid().ToString("N");
            string showFile = Path.GetTempFileName();
            using (var running = new SingleInstanceControl())
            using (var received = new ManualResetEventSlim())
            {
                string args = null;
                running.NewCommandArgsReady += (s, e) => { args = e.Value; received.Set(); };
                Assert.True(running.RegisterInstance(key, new string[0]));

                var second = new SingleInstanceControl();
                Assert.False(second.RegisterInstance(key, new[] { showFile }));

                Assert.True(received.Wait(5000));
                Assert.Equal("\"" + Path.GetFullPath(showFile) + "\"", args);
                // The mutex is re-entrant on its owner thread, so the check runs on another one.
                bool isRunning = false;
                var checkThread = new Thread(() => isRunning = second.IsAnotherInstanceRunning(key));
                checkThread.Start();
                checkThread.Join();
                Assert.True(isRunning);
            }
            File.Delete(showFile);
        }
    }
}
