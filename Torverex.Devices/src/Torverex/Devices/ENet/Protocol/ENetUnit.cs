namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Ushort values as used on the wire.
    /// </summary>
    public enum ENetUnit : ushort
    {
        None = 0,
        Centigrade = 1,
        // The name 037's web modules use for the same unit.
        Celsius = Centigrade,
    }
}
