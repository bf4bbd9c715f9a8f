/*
 * Queues one ZZY addressed Single to deviceId as the sequence's only step.
 */
namespace A
{
	internal sealed class KL:BX
	{
		// Methods
		internal KL(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new ZZY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
		}
	}
}
