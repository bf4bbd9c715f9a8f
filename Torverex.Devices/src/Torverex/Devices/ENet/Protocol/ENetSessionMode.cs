namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// How the messages of an ECube session are secured.
    /// </summary>
    public enum ENetSessionMode : byte
    {
        None = 0,
        Encrypted = 1
    }
}
