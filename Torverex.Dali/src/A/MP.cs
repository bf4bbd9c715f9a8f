/*
 * Queues YMY for broadcast, then the same WVY, WFY (with an extra 0) and GFY broadcast steps as
 * CL, every one using byte.MaxValue as the address.
 */
namespace A
{
	internal sealed class MP:BX
	{
		// Methods
		internal MP(LH deviceAccessor, int commandNo)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new YMY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
			base.AddCommand(new WVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
			base.AddCommand(new WFY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue, 0));
			base.AddCommand(new GFY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, byte.MaxValue));
		}
	}
}
