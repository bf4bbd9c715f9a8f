/*
 * Queues one TVY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class NL:BX
	{
		// Methods
		internal NL(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new TVY(addressType, address));
		}
	}
}
