/*
 * Queues one UKY command carrying deviceId as the sequence's only step.
 */
namespace A
{
	internal sealed class QP:BX
	{
		// Methods
		internal QP(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new UKY(deviceId));
		}
	}
}
