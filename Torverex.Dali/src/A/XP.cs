/*
 * Queues one MMY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class XP:BX
	{
		// Methods
		internal XP(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new MMY());
		}
	}
}
