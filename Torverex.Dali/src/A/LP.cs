/*
 * Queues one ODY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class LP:BX
	{
		// Methods
		internal LP(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new ODY());
		}
	}
}
