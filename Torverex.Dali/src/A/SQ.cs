/*
 * Queues one VZY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class SQ:BX
	{
		// Methods
		internal SQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new VZY(addressType, address));
		}
	}
}
