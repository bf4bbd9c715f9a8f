/*
 * Queues one RZY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class GX:BX
	{
		// Methods
		internal GX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new RZY(addressType, address));
		}
	}
}
