/*
 * Queues one JMY carrying brightness_value, raised to CommandPriority.Priority4 through its
 * Priority property.
 */
namespace A
{
	internal sealed class DA:BX
	{
		// Methods
		internal DA(LH deviceAccessor, int commandNo, byte brightness_value)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new JMY(brightness_value){Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
		}
	}
}
