/*
 * Queues XSY carrying deviceId first, then UZY for the given address type and address.
 */
namespace A
{
	internal sealed class XX:BX
	{
		// Methods
		internal XX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new XSY(deviceId));
			base.AddCommand(new UZY(addressType, address));
		}
	}
}
