/*
 * Queues one RVY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class BL:BX
	{
		// Methods
		internal BL(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new RVY(addressType, address));
		}
	}
}
