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
        public static void Prepare()
        {
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
            LogRepositories.Ensure("VideoEditingSession", "TORVEREX.MediaLibrary.Util");
        }
    }
}
