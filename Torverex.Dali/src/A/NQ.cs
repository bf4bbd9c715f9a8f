/*
 * Queues one EFY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class NQ:BX
	{
		// Methods
		internal NQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new EFY(addressType, address));
		}
	}
}
