/*
 * Queues one BKY addressed Single to deviceId as the sequence's only step.
 */
namespace A
{
	internal sealed class GP:BX
	{
		// Methods
		internal GP(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new BKY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
		}
	}
}
