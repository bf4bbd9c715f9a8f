/*
 * Queues one ROY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class RQ:BX
	{
		// Methods
		internal RQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new ROY(addressType, address));
		}
	}
}
