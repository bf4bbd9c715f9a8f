/*
 * Queues IOY, WOY and AOY in that order, each addressed Single with errorType passed as the
 * address.
 */
namespace A
{
	internal sealed class XQ:BX
	{
		// Methods
		internal XQ(LH deviceAccessor, int commandNo, byte errorType)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new IOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, errorType));
			base.AddCommand(new WOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, errorType));
			base.AddCommand(new AOY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, errorType));
		}
	}
}
