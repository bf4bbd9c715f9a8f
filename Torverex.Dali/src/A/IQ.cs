/*
 * Queues one QSY command carrying address as the sequence's only step.
 */
namespace A
{
	internal sealed class IQ:BX
	{
		// Methods
		internal IQ(LH deviceAccessor, int commandNo, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new QSY(address));
		}
	}
}
