/*
 * Queues one WSY built from the address type, address and deviceId, with nothing queued before or
 * after it.
 */
namespace A
{
	internal sealed class MQ:BX
	{
		// Methods
		internal MQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new WSY(addressType, address, deviceId));
		}
	}
}
