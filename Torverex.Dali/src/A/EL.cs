/*
 * Queues three commands, VVY, BVY and NVY in that order, each addressed Single to deviceId, with
 * no other input.
 */
namespace A
{
	internal sealed class EL:BX
	{
		// Methods
		internal EL(LH deviceAccessor, int commandNo, byte deviceId)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new VVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
			base.AddCommand(new BVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
			base.AddCommand(new NVY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, deviceId));
		}
	}
}
