/*
 * Queues one DOY command carrying errorType as the sequence's only step.
 */
namespace A
{
	internal sealed class QQ:BX
	{
		// Methods
		internal QQ(LH deviceAccessor, int commandNo, byte errorType)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new DOY(errorType));
		}
	}
}
