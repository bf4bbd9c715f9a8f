/*
 * Queues one AFY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class LL:BX
	{
		// Methods
		internal LL(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new AFY());
		}
	}
}
