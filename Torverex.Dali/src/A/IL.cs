/*
 * Queues one MBY command carrying bitmap as the sequence's only step.
 */
namespace A
{
	internal sealed class IL:BX
	{
		// Methods
		internal IL(LH deviceAccessor, int commandNo, byte bitmap)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new MBY(bitmap));
		}
	}
}
