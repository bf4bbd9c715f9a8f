/*
 * Queues one EVY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class AL:BX
	{
		// Methods
		internal AL(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new EVY());
		}
	}
}
