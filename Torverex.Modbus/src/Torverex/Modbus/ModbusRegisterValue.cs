using Torverex.Modbus;

#nullable enable
namespace Torverex.Modbus
{
	/// <summary>
	/// Stores 16-bit data.
	/// </summary>
	internal sealed class ModbusRegisterValue
	{
		public ushort Address;
		public byte LowByte;
		public byte HighByte;

		public ModbusRegisterValue(ushort address)
		{
			this.Address = address;
			this.LowByte = 0;
			this.HighByte = 0;
		}

		/// <summary>
		/// Combines the low and high byte of this value to one ushort value.
		/// </summary>
		public ushort Value
		{
			// High byte in the upper 8 bits; HighByte 0x12 and LowByte 0x34 give 0x1234.
			get => (ushort)(this.LowByte + ((this.HighByte << 8) & 0xFF00));
			set
			{
				// The setter splits the value the same way, so a write followed by a read returns
				// the same number.
				this.LowByte = (byte)(value & 0xFF);
				this.HighByte = (byte)(value >> 8 & 0xFF);
			}
		}

		public byte GetByte(HighLow highLow)
		{
			return highLow == HighLow.High ? this.HighByte : this.LowByte;
		}
	}
}
#nullable disable
