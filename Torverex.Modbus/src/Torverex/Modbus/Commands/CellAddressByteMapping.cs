/*
 * Pairs a byte index with a Modbus register address and a HighLow byte mapping in a plain record
 * whose fields stay writable.
 */
#nullable enable
namespace Torverex.Modbus.Commands
{
	public class CellAddressByteMapping
	{
		public int ByteIndex;
		public ushort ModbusAddress;
		public HighLow ByteMapping;

		public CellAddressByteMapping(int byteIndex, ushort modbusAddress, HighLow byteMapping)
		{
			this.ModbusAddress = modbusAddress;
			this.ByteIndex = byteIndex;
			this.ByteMapping = byteMapping;
		}
	}
}
#nullable disable
