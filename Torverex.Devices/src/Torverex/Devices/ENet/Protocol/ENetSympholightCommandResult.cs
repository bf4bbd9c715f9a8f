/*
 * A command result byte: 0 is Ok, and 1 to 4 each name a non-Ok outcome.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public  enum ENetSympholightCommandResult : byte
    {
        Ok = 0,
        ChallengeExpired = 1,
        Denied = 2,
        Occupied = 3,
        Expired = 4,
    }
}
