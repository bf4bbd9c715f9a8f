/*
 * Queues one XOY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class JQ:BX
	{
		// Methods
		internal JQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new XOY(addressType, address));
		}
	}
}
