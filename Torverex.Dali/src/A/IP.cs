/*
 * Queues OKY with dtr and l_address, in that argument order, then RDY addressed Single to
 * h_address at Priority4.
 */
namespace A
{
	internal sealed class IP:BX
	{
		// Methods
		internal IP(LH deviceAccessor, int commandNo, byte h_address, byte l_address, byte dtr)
			: base(deviceAccessor, commandNo, null)
		{
			base.AddCommand(new OKY(dtr, l_address));
			base.AddCommand(new RDY(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, h_address){Priority = Torverex.Devices.Contracts.Internal.Dali.Engine.CommandPriority.Priority4});
		}
	}
}
