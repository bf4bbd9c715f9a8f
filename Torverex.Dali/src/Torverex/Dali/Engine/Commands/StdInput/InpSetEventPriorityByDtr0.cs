using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	/// <summary>
	/// Configuration command that takes the event priority from DTR0, so DTR0 must already hold the
	/// value when this frame is sent.
	/// </summary>
	internal class InpSetEventPriorityByDtr0 : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		/// <param name="instanceAddress">Instanz-Adresse.</param>
		public InpSetEventPriorityByDtr0(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, true,
						 CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 97 goes to one individual instance only, picked by instanceAddress at the
			// given device address.
			this.InpOpCode = 97; // Siehe Spec. 9.12.98
		}
	}
}
