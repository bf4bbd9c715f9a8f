/*
 * Queues one WZY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class KQ:BX
	{
		// Methods
		internal KQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new WZY(addressType, address));
		}
	}
}
