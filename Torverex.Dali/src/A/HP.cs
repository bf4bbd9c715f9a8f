/*
 * Queues a single GG instance, built with no arguments, as the only step.
 */
namespace A
{
	internal sealed class HP:BX
	{
		// Methods
		internal HP(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new GG());
		}
	}
}
