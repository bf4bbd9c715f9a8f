/*
 * Queues one ZNY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class DP:BX
	{
		// Methods
		internal DP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new ZNY(addressType, address));
		}
	}
}
