/*
 * Queues one GZY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class AX:BX
	{
		// Methods
		internal AX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new GZY(addressType, address));
		}
	}
}
