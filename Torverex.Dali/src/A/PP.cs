/*
 * Queues one OMY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class PP:BX
	{
		// Methods
		internal PP(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new OMY());
		}
	}
}
