/*
 * Queues BKY addressed Single to source_address, then OKY(2, destination_address) and a JMY, both
 * at Priority4.
 */
namespace A
{
	internal sealed class YA:BX
	{
		// Methods
		internal YA(LH deviceAccessor, int commandNo, byte source_address, byte destination_address, bool isSealed)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new BKY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, source_address));
			base.AddCommand(new OKY(2, destination_address){Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
			// JMY carries 0 when isSealed is true and 85 otherwise.
			base.AddCommand(new JMY((byte)(isSealed ? 0 : 85)){Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
		}
	}
}
