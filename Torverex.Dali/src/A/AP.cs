/*
 * Queues one YYY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class AP:BX
	{
		// Methods
		internal AP(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new YYY(addressType, address));
		}
	}
}
