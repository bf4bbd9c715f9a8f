/*
 * Queues one HSY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class PX:BX
	{
		// Methods
		internal PX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new HSY(addressType, address));
		}
	}
}
