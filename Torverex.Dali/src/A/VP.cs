/*
 * Queues YDY, DDY and KDY in that order, each addressed Single to deviceId, with nothing else.
 */
namespace A
{
	internal sealed class VP:BX
	{
		// Methods
		internal VP(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new YDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
			base.AddCommand(new DDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
			base.AddCommand(new KDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
		}
	}
}
