/*
 * Publish-data-set reply codes: 0 is Ok, and 1 to 4 name error cases.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum PublishDataSetResponseErrorCode
    {
        Ok = 0,
        ChecksumMissmatch = 1,
        OldRev = 2,
        Time = 3,
        Early = 4
    }
}
