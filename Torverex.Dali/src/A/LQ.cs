/*
 * Queues one SFY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class LQ:BX
	{
		// Methods
		internal LQ(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new SFY());
		}
	}
}
