namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Implicit values 1 through 6 after None. Order is significant.
    /// </summary>
    public enum ECubeSensorUnit : byte
    {
        None = 0,
        DegreeCentigrade,
        Percent,
        Lux,
        Watt,
        Joule,
        Count
    }
}
