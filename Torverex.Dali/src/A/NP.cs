/*
 * Queues one AKY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class NP:BX
	{
		// Methods
		internal NP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new AKY(addressType, address));
		}
	}
}
