using System;
using System.Linq;

namespace Torverex.Tests.Content
{
    /// <summary>
    /// What the host sets up before the media classes run: System.Drawing on Linux and the named
    /// log4net repositories that those classes log into.
    /// </summary>
    internal static class ContentTestSetup
    {
        /// <summary>
        /// Tests that set the shared media manager of the media property types run one after
        /// another.
        /// </summary>
        public const string MediaPropertyCollection = "Content media property types";

        private static readonly object Sync = new object();

        public static void Prepare()
        {
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
            lock (Sync)
            {
                foreach (string repository in new[] { "VideoEditingSession", "TORVEREX.MediaLibrary.Util" })
                {
                    if (!log4net.LogManager.GetAllRepositories().Any(r => r.Name == repository))
                    {
                        log4net.LogManager.CreateRepository(repository);
                    }
                }
            }
        }
    }
}
