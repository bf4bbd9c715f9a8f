/*
 * Queues one RDY addressed Single to deviceId, raised to Priority4 through its Priority property.
 */
namespace A
{
	internal sealed class WP:BX
	{
		// Methods
		internal WP(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new RDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId){Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
		}
	}
}
