/*
 * Mutable RDM device identity: manufacturer, device and sub-device numbers.
 */
namespace Torverex.Contracts.Rdm
{
    public interface IRdmDeviceId
    {
        ushort ManufacturerId { get; set; }
        uint DeviceId { get; set; }
        ushort SubDeviceIndex { get; set; }
    }
}
