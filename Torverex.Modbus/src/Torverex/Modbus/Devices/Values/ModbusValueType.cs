namespace Torverex.Modbus.Devices.Values
{
    /// <summary>
    /// The type of a value. The 16-bit types and Bool take one register (two byte mappings), the
    /// 32-bit types two registers (four byte mappings). The other names are aliases.
    /// </summary>
    public enum ModbusValueType
    {
        Bool = 0,
        UInt16 = 1,
        Int16 = 2,
        UInt32 = 3,
        Int32 = 4,
        Float32 = 5,

        Bit = Bool,
        Boolean = Bool,
        U16 = UInt16,
        S16 = Int16,
        SInt16 = Int16,
        U32 = UInt32,
        S32 = Int32,
        SInt32 = Int32,
        Float = Float32,
        DecFloat = Float32,
        FloatTwoRegisters = Float32,
        /// <summary>
        /// A signed integer in one register (two byte mappings).
        /// </summary>
        IntTwoRegisters = Int16
    }
}
