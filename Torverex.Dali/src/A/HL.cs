/*
 * Queues one RNY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class HL:BX
	{
		// Methods
		internal HL(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new RNY(addressType, address));
		}
	}
}
