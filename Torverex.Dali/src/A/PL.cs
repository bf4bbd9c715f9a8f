/*
 * Queues one NNY command carrying deviceId as the sequence's only step.
 */
namespace A
{
	internal sealed class PL:BX
	{
		// Methods
		internal PL(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new NNY(deviceId));
		}
	}
}
