/*
 * Queues one LSY command carrying deviceId as the sequence's only step.
 */
namespace A
{
	internal sealed class WQ:BX
	{
		// Methods
		internal WQ(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new LSY(deviceId));
		}
	}
}
