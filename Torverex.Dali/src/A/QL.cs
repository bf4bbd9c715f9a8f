/*
 * Splits a 24-bit address into low, middle and high bytes and queues PVY, AVY and LVY for them, in
 * that order; bits above 24 are dropped.
 */
namespace A
{
	internal sealed class QL:BX
	{
		// Methods
		internal QL(LH deviceAccessor, int commandNo, uint address, uint queried_mask)
			: base(deviceAccessor, commandNo, null)
		{
			// Here a byte equal to the matching queried_mask byte is skipped; e.g. 0x0A0B0C with
			// mask 0x0A0B00 queues only PVY(0x0C).
			byte addressByte = (byte)(address & 255u);
			byte maskByte = (byte)(queried_mask & 255u);
			if (addressByte != maskByte)
			{
				base.AddCommand(new PVY(addressByte));
			}
			addressByte = (byte)(address >> 8 & 255u);
			maskByte = (byte)(queried_mask >> 8 & 255u);
			if (addressByte != maskByte)
			{
				base.AddCommand(new AVY(addressByte));
			}
			addressByte = (byte)(address >> 16 & 255u);
			maskByte = (byte)(queried_mask >> 16 & 255u);
			if (addressByte != maskByte)
			{
				base.AddCommand(new LVY(addressByte));
			}
			// With MaximumRetries at 0, another LVY with the high byte follows, so LVY is queued
			// twice when the high bytes differ.
			if (base.MaximumRetries == 0)
			{
				addressByte = (byte)(address >> 16 & 255u);
				base.AddCommand(new LVY(addressByte));
			}
		}

		internal QL(LH deviceAccessor, int commandNo, uint address)
			: base(deviceAccessor, commandNo, null)
		{
			byte addressByte = (byte)(address & 255u);
			this.AddCommand(new PVY(addressByte));
			addressByte = (byte)(address >> 8 & 255u);
			this.AddCommand(new AVY(addressByte));
			addressByte = (byte)(address >> 16 & 255u);
			this.AddCommand(new LVY(addressByte));
		}
	}
}
