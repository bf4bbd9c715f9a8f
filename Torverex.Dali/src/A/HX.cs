/*
 * Queues XSY carrying deviceId first, then TZY for the given address type and address.
 */
namespace A
{
	internal sealed class HX:BX
	{
		// Methods
		internal HX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new XSY(deviceId));
			base.AddCommand(new TZY(addressType, address));
		}
	}
}
