using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	/// <summary>
	/// Configuration command that sets instance group 1 from DTR0, so DTR0 must already hold the
	/// group number.
	/// </summary>
	internal class InpSetInstanceGroup1ByDtr0 : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse.</param>
		/// <param name="instanceAddress">Instanz-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		public InpSetInstanceGroup1ByDtr0(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, true,
						 CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 101 goes to one individual instance only; the group value is read from DTR0,
			// not from this frame.
			this.InpOpCode = 101; // Siehe Spec. 9.12.99
		}
	}
}
