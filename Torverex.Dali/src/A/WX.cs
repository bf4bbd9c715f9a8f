/*
 * Queues one JZY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class WX:BX
	{
		// Methods
		internal WX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new JZY(addressType, address));
		}
	}
}
