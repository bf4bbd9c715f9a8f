/*
 * Queues one IZY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class IX:BX
	{
		// Methods
		internal IX(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new IZY(addressType, address));
		}
	}
}
