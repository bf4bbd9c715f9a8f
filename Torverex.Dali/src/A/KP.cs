/*
 * Queues one XVY addressed Single to deviceId as the sequence's only step.
 */
namespace A
{
	internal sealed class KP:BX
	{
		// Methods
		internal KP(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new XVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
		}
	}
}
