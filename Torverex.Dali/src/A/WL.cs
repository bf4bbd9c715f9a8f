/*
 * Queues one SBY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class WL:BX
	{
		// Methods
		internal WL(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new SBY());
		}
	}
}
