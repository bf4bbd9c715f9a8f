/*
 * Three sensor sub-message codes counted up from 0 for None.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum MessageLayer3ECubeSensor : ushort
    {
        None = 0x00,
        Data = 0x01,
        Poll = 0x02
    }
}
