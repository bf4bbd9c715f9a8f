/*
 * Queues BKY addressed Single to source_address, then, when isSealed is true, an extra OKY(2,
 * h_destination_address) and JMY(85) pair, and finally OKY and JMY carrying the destination bytes
 * and brightness_value.
 */
namespace A
{
	internal sealed class KA:BX
	{
		// Methods
		internal KA(LH deviceAccessor, int commandNo, byte source_address, byte h_destination_address, byte l_destination_address, byte brightness_value, bool isSealed)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new BKY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, source_address));
			if (isSealed)
			{
				base.AddCommand(new OKY(2, h_destination_address)
					{Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
				base.AddCommand(new JMY(85)
					{Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
			}
			// Like the sealed pair, this final pair is set to Priority4, while BKY at the start
			// keeps its default priority.
			base.AddCommand(new OKY(l_destination_address, h_destination_address)
				{Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
			base.AddCommand(new JMY(brightness_value)
				{Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
		}
	}
}
