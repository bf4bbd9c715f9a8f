/*
 * Queues one TSY built from the address type, address and deviceId, with no other steps.
 */
namespace A
{
	internal sealed class TX:BX
	{
		// Methods
		internal TX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new TSY(addressType, address, deviceId));
		}
	}
}
