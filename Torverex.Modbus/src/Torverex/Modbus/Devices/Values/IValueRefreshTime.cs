namespace Torverex.Modbus.Devices.Values
{
    /// <summary>
    /// A value to be read again, and the delay in milliseconds after the owning value changes.
    /// </summary>
    public interface IValueRefreshTime
    {
        string Identifier { get; }

        long TimeInMilliseconds { get; }
    }
}
