/*
 * Queues one XSY command carrying startAddress as the sequence's only step.
 */
namespace A
{
	internal sealed class AQ:BX
	{
		// Methods
		internal AQ(LH deviceAccessor, int commandNo, byte startAddress)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new XSY(startAddress));
		}
	}
}
