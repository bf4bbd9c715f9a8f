/*
 * Queues one JOY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class ZQ:BX
	{
		// Methods
		internal ZQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new JOY(addressType, address));
		}
	}
}
