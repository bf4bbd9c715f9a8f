/*
 * Push-change reply codes: 0 is Ok, and 1 and 2 name error cases.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum PushChangeResponseErrorCode
    {
        Ok = 0,
        ChecksumMissmatch = 1,
        NoMaster = 2
    }
}
