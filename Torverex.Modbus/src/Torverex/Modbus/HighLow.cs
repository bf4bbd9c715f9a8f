namespace Torverex.Modbus
{
    /// <summary>
    /// The half of a 16-bit register that one value byte maps to.
    /// </summary>
    public enum HighLow
    {
        Low = 0,
        High = 1
    }
}
