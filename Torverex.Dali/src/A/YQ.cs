/*
 * Queues one YOY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class YQ:BX
	{
		// Methods
		internal YQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new YOY(addressType, address));
		}
	}
}
