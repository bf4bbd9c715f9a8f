namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Ushort values as used on the wire.
    /// </summary>
    public enum ENetUnit : ushort
    {
        None = 0,
        Centigrade = 1,
    }
}
