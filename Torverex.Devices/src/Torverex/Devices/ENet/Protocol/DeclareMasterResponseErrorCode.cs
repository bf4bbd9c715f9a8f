/*
 * Result codes of a declare-master reply: 0 is Ok, and each nonzero value names an error case.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum DeclareMasterResponseErrorCode
    {
        Ok = 0,
        LowPrio = 1,
        OldRev = 2,
        Busy = 3,
    }
}
