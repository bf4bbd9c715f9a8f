/*
 * Queues one HYY built from the address type, address and group, with no other steps.
 */
namespace A
{
	internal sealed class RP:BX
	{
		// Methods
		internal RP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte group)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new HYY(addressType, address, group));
		}
	}
}
