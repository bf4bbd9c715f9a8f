/*
 * Queues one JVY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class VL:BX
	{
		// Methods
		internal VL(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new JVY(addressType, address));
		}
	}
}
