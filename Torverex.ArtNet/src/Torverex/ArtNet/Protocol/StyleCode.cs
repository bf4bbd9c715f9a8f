namespace Torverex.ArtNet.Protocol;

/// <summary>
/// The equipment style a node reports in its ArtPollReply.
/// </summary>
public enum StyleCode : byte
{
    /// <summary>
    /// A DMX to / from Art-Net device.
    /// </summary>
    StNode = 0x00,

    /// <summary>
    /// A lighting console or other controller.
    /// </summary>
    StController = 0x01,

    /// <summary>
    /// A media server.
    /// </summary>
    StMedia = 0x02,

    /// <summary>
    /// A network routing device.
    /// </summary>
    StRoute = 0x03,

    /// <summary>
    /// A backup device.
    /// </summary>
    StBackup = 0x04,

    /// <summary>
    /// A configuration or diagnostic tool.
    /// </summary>
    StConfig = 0x05,

    /// <summary>
    /// A visualiser.
    /// </summary>
    StVisual = 0x06
}
