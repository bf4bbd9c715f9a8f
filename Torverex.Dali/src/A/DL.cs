/*
 * Compares two 16-bit masks for one device and queues a command for each bit that changed: CSY for
 * a bit newly set, FZY for a bit newly cleared, both addressed Single to deviceId with the bit
 * index.
 */
using System;

namespace A
{
	internal sealed class DL:BX
	{
		// Methods
		internal DL(LH deviceAccessor, int commandNo, byte deviceId, ushort current, ushort previous)
			: base(deviceAccessor, commandNo, null)
		{
			if (deviceAccessor == null)
			{
				throw new ArgumentNullException(QBY.K(8784));
			}
			// Bits are checked from 0 upward, so commands are queued in ascending bit order; e.g.
			// current 0x0005 with previous 0x0004 queues only CSY for bit 0.
			for (int i = 0; i < 16; i++)
			{
				uint bitMask = (ushort)(1 << i);
				bool isSet = (current & bitMask) != 0U;
				bool wasSet = (previous & bitMask) != 0U;
				DL.BitChange change = DL.BitChange.None;
				if (wasSet != isSet)
				{
					change = (isSet ? DL.BitChange.Set : DL.BitChange.Cleared);
				}
				switch (change)
				{
				case DL.BitChange.Set:
					this.AddCommand(new CSY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId, (byte)i));
					break;
				case DL.BitChange.Cleared:
					this.AddCommand(new FZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId, (byte)i));
					break;
				}
			}
		}

		private enum BitChange
		{
			None = 0,
			Set = 1,
			Cleared = 2
		}
	}
}
