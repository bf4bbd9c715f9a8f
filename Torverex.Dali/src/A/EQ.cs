/*
 * Queues one GSY command for the given address type and address, as the only step.
 */
namespace A
{
	internal sealed class EQ:BX
	{
		// Methods
		internal EQ(LH deviceAccessor, int commandNo, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType addressType, byte address)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new GSY(addressType, address));
		}
	}
}
