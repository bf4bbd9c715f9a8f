namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Kind of password a connection challenge answer is made from, sent as a byte; None = 0
    /// means no password.
    /// </summary>
    public enum ENetChallengeType : byte
    {
        None = 0,
    }
}
