using Torverex.Contracts.Rdm;

namespace Torverex.Sympholight.Scripting.Api;

/// <summary>
/// Rdm device ID. Contains the device information for the device which a command is sent to by the Rdm controler.
/// An instance sending Rdm commands occasionally needs a way to internaly "route" the command to exactly the right device.
/// </summary>
internal sealed class RdmDeviceId : IRdmDeviceId
{
    /// <summary>
    /// All bits set: 0xFFFF for a 16-bit manufacturer id and 0xFFFFFFFF for a 32-bit device id, so
    /// these match every manufacturer or device.
    /// </summary>
    public static readonly ushort AllManufacturerIds = 0xFFFF;
    public static readonly uint AllDeviceIds = 0xFFFFFFFF;
    /// <summary>
    /// Sub-device value of 0xFFFF, the same as the all-manufacturers value.
    /// </summary>
    public static readonly ushort SubDeviceIdReturnPayloadValue = 0xFFFF;

    /// <summary>
    /// Initializes a new instance of the <see cref="RdmDeviceId"/> class.
    /// </summary>
    public RdmDeviceId()
    {
    }

    /// <summary>
    /// Gets or sets the manufacturer id.
    /// </summary>
    public ushort ManufacturerId { get; set; }

    /// <summary>
    /// Gets or sets the device id.
    /// </summary>
    public uint DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the sub device index.
    /// </summary>
    public ushort SubDeviceIndex { get; set; }
}
