namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Where an ECube connection request comes from.
    /// </summary>
    public enum ECubeConnectionSource : byte
    {
        None = 0
    }
}
