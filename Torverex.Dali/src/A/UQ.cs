/*
 * Queues one USY command, built with no arguments, as the sequence's only step.
 */
namespace A
{
	internal sealed class UQ:BX
	{
		// Methods
		internal UQ(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new USY());
		}
	}
}
