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
        Count,

        // Other names of the units above, as the device configurations name them.
        Celsius = DegreeCentigrade,
        Celcius = DegreeCentigrade,
        Percentage = Percent,
        PercentRelativeHumidity = Percent
    }
}
