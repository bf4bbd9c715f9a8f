/*
 * A two-valued reply status in which 0 is the acknowledgement, and the default.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum CooperationResponseStatus
    {
        Ack = 0,
        Nack = 1,
    }
}
