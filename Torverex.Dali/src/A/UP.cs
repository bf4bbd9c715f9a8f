/*
 * Splits a 24-bit address into low, middle and high bytes and queues TDY, HDY and UDY for them, in
 * that order; bits above 24 are dropped.
 */
namespace A
{
	internal sealed class UP:BX
	{
		// Methods
		internal UP(LH deviceAccessor, int commandNo, uint address, uint queried_mask)
			: base(deviceAccessor, commandNo, null)
		{
			// Here a byte equal to the matching queried_mask byte is skipped; an all-matching pair
			// such as 0x00FF10 and 0x00FF10 queues nothing from these checks.
			byte addressByte = (byte)(address & 255u);
			byte maskByte = (byte)(queried_mask & 255u);
			if (addressByte != maskByte)
			{
				base.AddCommand(new TDY(addressByte));
			}
			addressByte = (byte)(address >> 8 & 255u);
			maskByte = (byte)(queried_mask >> 8 & 255u);
			if (addressByte != maskByte)
			{
				base.AddCommand(new HDY(addressByte));
			}
			addressByte = (byte)(address >> 16 & 255u);
			maskByte = (byte)(queried_mask >> 16 & 255u);
			if (addressByte != maskByte)
			{
				base.AddCommand(new UDY(addressByte));
			}
			// With MaximumRetries at 0, UDY with the high byte is queued again, so it appears
			// twice when the high bytes differ.
			if (base.MaximumRetries == 0)
			{
				addressByte = (byte)(address >> 16 & 255u);
				base.AddCommand(new UDY(addressByte));
			}
		}

		internal UP(LH deviceAccessor, int commandNo, uint address)
			: base(deviceAccessor, commandNo, null)
		{
			byte addressByte = (byte)(address & 255u);
			this.AddCommand(new TDY(addressByte));
			addressByte = (byte)(address >> 8 & 255u);
			this.AddCommand(new HDY(addressByte));
			addressByte = (byte)(address >> 16 & 255u);
			this.AddCommand(new UDY(addressByte));
		}
	}
}
