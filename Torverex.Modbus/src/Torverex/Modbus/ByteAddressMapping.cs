using System.Diagnostics;
using Torverex.Modbus;

namespace Torverex.Modbus
{
    /// <summary>
    /// Maps one value byte to the high or low half of a register address; the setters are internal
    /// so only this assembly can change a mapping.
    /// </summary>
    internal sealed class ByteAddressMapping : Torverex.Modbus.Configs.IByteAddressMapping
    {
        internal ByteAddressMapping(ushort address, HighLow mapToValueByte)
        {
            Address = address;
            MapToValueByte = mapToValueByte;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort address;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HighLow mapToValueByte;

        public ushort Address
        {
            get => address;
            internal set => address = value;
        }

        public HighLow MapToValueByte
        {
            get => mapToValueByte;
            internal set => mapToValueByte = value;
        }
    }
}
