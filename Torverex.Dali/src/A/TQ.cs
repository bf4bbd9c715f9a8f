/*
 * Queues one MFY command carrying bitmap as the sequence's only step.
 */
namespace A
{
	internal sealed class TQ:BX
	{
		// Methods
		internal TQ(LH deviceAccessor, int commandNo, byte bitmap)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new MFY(bitmap));
		}
	}
}
