/*
 * Queues one DBY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class TL:BX
	{
		// Methods
		internal TL(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new DBY());
		}
	}
}
