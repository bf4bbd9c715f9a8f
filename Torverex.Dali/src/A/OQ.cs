/*
 * Queues one KJY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class OQ:BX
	{
		// Methods
		internal OQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new KJY(addressType, address));
		}
	}
}
