/*
 * Queues one PSY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class DQ:BX
	{
		// Methods
		internal DQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new PSY(addressType, address));
		}
	}
}
