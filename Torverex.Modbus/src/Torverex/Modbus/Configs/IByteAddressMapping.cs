namespace Torverex.Modbus.Configs
{
    /// <summary>
    /// Maps one byte of a value to the high or low half of a register. The position of the
    /// mapping in a value configuration is the byte's position in the value, most significant
    /// byte first.
    /// </summary>
    public interface IByteAddressMapping
    {
        ushort Address { get; }

        HighLow MapToValueByte { get; }
    }
}
