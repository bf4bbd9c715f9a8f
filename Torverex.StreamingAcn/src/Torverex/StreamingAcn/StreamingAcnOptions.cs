using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.StreamingAcn
{
    /// <summary>
    /// Class holding user settings of the Streaming ACN (E1.31) output.
    /// </summary>
    [OptionBinding("StreamingAcn")]
    public class StreamingAcnOptions
    {
        /// <summary>
        /// Position of the options in the app settings.
        /// </summary>
        public const string Position = "StreamingAcn";

        /// <summary>
        /// True if the Streaming ACN library is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The source name sent in every packet; the instance name when empty.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// The priority of the data sent, 0 to 200.
        /// </summary>
        public byte Priority { get; set; } = 100;

        /// <summary>
        /// The universe whose synchronization packets follow each frame; 0 sends no
        /// synchronization and the data is output at once.
        /// </summary>
        public ushort SyncUniverse { get; set; }

        /// <summary>
        /// The allowed MAC addresses.
        /// </summary>
        public string[] MacAllowList { get; set; }

        /// <summary>
        /// The denied MAC addresses.
        /// </summary>
        public string[] MacDenyList { get; set; }

        /// <summary>
        /// The allowed IP addresses.
        /// </summary>
        public string[] IpAllowList { get; set; }

        /// <summary>
        /// The denied IP addresses.
        /// </summary>
        public string[] IpDenyList { get; set; }

        /// <summary>
        /// The IP or MAC address of the preferred network interface.
        /// </summary>
        public string DefaultInterface { get; set; }
    }
}
