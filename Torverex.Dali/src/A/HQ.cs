/*
 * Queues one YZY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class HQ:BX
	{
		// Methods
		internal HQ(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new YZY());
		}
	}
}
