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

        public static void Prepare()
        {
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
            LogRepositories.Ensure("VideoEditingSession", "TORVEREX.MediaLibrary.Util");
        }
    }
}
