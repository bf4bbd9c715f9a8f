/*
 * Queues one HVY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class XL:BX
	{
		// Methods
		internal XL(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new HVY());
		}
	}
}
