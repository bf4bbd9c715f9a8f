/*
 * Queues three broadcast commands, each using byte.MaxValue as the address: WVY, then WFY with an
 * extra 0, then GFY, in that order.
 */
namespace A
{
	internal sealed class CL:BX
	{
		// Methods
		internal CL(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new WVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
			base.AddCommand(new WFY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue, 0));
			base.AddCommand(new GFY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
		}
	}
}
