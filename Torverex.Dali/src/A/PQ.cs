/*
 * Splits a 24-bit address into low, middle and high bytes and queues EZY, CZY and BZY for them, in
 * that order; bits above 24 are dropped.
 */
namespace A
{
	internal sealed class PQ:BX
	{
		// Methods
		internal PQ(LH deviceAccessor, int commandNo, uint address, uint queried_mask)
			: base(deviceAccessor, commandNo, null)
		{
			byte addressByte = (byte)(address & 255u);
			byte maskByte = (byte)(queried_mask & 255u);
			// This constructor skips a byte equal to the matching queried_mask byte; e.g. 0x123456
			// with mask 0x120056 queues only CZY(0x34).
			if (addressByte != maskByte)
			{
				base.AddCommand(new EZY(addressByte));
			}
			addressByte = (byte)(address >> 8 & 255u);
			maskByte = (byte)(queried_mask >> 8 & 255u);
			if (addressByte != maskByte)
			{
				base.AddCommand(new CZY(addressByte));
			}
			addressByte = (byte)(address >> 16 & 255u);
			maskByte = (byte)(queried_mask >> 16 & 255u);
			if (addressByte != maskByte)
			{
				base.AddCommand(new BZY(addressByte));
			}
			// With MaximumRetries at 0, LVY carrying the high byte is added last.
			if (base.MaximumRetries == 0)
			{
				addressByte = (byte)(address >> 16 & 255u);
				base.AddCommand(new LVY(addressByte));
			}
		}

		internal PQ(LH deviceAccessor, int commandNo, uint address)
			: base(deviceAccessor, commandNo, null)
		{
			byte addressByte = (byte)(address & 255u);
			this.AddCommand(new EZY(addressByte));
			addressByte = (byte)(address >> 8 & 255u);
			this.AddCommand(new CZY(addressByte));
			addressByte = (byte)(address >> 16 & 255u);
			this.AddCommand(new BZY(addressByte));
		}
	}
}
