using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.ArtNet;

/// <summary>
/// Class holding user settings.
/// </summary>
[OptionBinding("ArtNet")]
public class ArtNetOptions
{
    /// <summary>
    /// Position of the options in the app settings.
    /// </summary>
    public const string Position = "ArtNet";

    /// <summary>
    /// True if the Art-Net library is enabled.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// The OEM code the library should use.
    /// </summary>
    public ushort OemCode { get; set; }

    /// <summary>
    /// The device short name.
    /// </summary>
    public string? ShortName { get; set; }

    /// <summary>
    /// The device long name.
    /// </summary>
    public string? LongName { get; set; }

    /// <summary>
    /// If true, it transmits a DMX sync telegram after each DMX data one. This mode can
    /// be used on Art-Net devices to synchronize their DMX output signals within one milliseconds
    /// to each another using an UDP broadcast telegram. The standard Art-Net does not support
    /// this mode.
    /// </summary>
    public bool SendDmxSync { get; set; }

    /// <summary>
    /// If true, reduces the maximum packet rate DMX output by limiting a packet sending to one
    /// only per DMX data refresh in any mode: synchronous or asynchronous and increases the DMX
    /// in to out latency reducing devices independency.
    /// </summary>
    /// <remarks>
    /// This option makes the Art-Net device comply with the standard Art-Net requirement for 44 packets per second
    /// for each DMX universe. But this may result in perceptible lighting latency.
    /// 
    /// If this option is not in use, and the Art-Net device is accepting DMX packets at a higher than 44 packets
    /// per second rate, setting this option may be of help. In any other standard Art-Net cases set this option to false.
    /// </remarks>
    public bool UseOptimizedTiming { get; set; }

    /// <summary>
    /// If true, always broadcasts all DMX packets when sending and accepts directed packets as well.
    /// </summary>
    /// <remarks>
    /// This option makes the Art-Net device comply with the standard Art-Net requirement for broadcasting
    /// DMX packets. Normally DMX packets should be always broadcast, but the standard cannot be implemented
    /// in all situations reliably if routing is not configured properly. If this option is not in use,
    /// and directed data is failing out, try setting this option to true.
    /// </remarks>
    public bool ForceDmxBroadcast { get; set; }

    /// <summary>
    /// The allowed MAC addresses.
    /// </summary>
    public string?[]? MacAllowList { get; set; }

    /// <summary>
    /// The denied MAC addresses. An address can not be on both lists.
    /// </summary>
    public string?[]? MacDenyList { get; set; }

    /// <summary>
    /// The allowed IP addresses.
    /// </summary>
#pragma warning disable CA2227
    /// <remarks>
    /// These settings are bound by the Settings manager. Therefore the arrays need to be read-write.
    /// </remarks>
    public string?[]? IpAllowList { get; set; }
#pragma warning restore CA2227

    /// <summary>
    /// The denied IP addresses. An address can not be on both lists.
    /// </summary>
#pragma warning disable CA2227
    /// <remarks>
    /// These settings are bound by the Settings manager. Therefore the arrays need to be read-write.
    /// </remarks>
    public string?[]? IpDenyList { get; set; }
#pragma warning restore CA2227

    /// <summary>
    /// The name (or IP address) of the preferred network interface.
    /// </summary>
    public string? DefaultInterface { get; set; }
}
