/*
 * Queues one OZY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class CQ:BX
	{
		// Methods
		internal CQ(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new OZY());
		}
	}
}
