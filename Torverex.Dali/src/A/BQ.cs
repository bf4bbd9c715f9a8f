/*
 * Queues one YJY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class BQ:BX
	{
		// Methods
		internal BQ(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new YJY());
		}
	}
}
