/*
 * Queues one VDY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class EP:BX
	{
		// Methods
		internal EP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new VDY(addressType, address));
		}
	}
}
