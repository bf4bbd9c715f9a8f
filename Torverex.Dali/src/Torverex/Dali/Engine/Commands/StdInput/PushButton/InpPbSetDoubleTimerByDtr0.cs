using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput.PushButton
{
	/// <summary>
	/// Configuration write: sets the double timer from DTR0, so DTR0 must hold the value first.
	/// </summary>
	internal class InpPbSetDoubleTimerByDtr0 : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse.</param>
		/// <param name="instanceAddress">Instanz-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		public InpPbSetDoubleTimerByDtr0(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, true,
				CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 1 goes to one individual instance; the value should not be below the minimum
			// returned by opcode 13.
			this.InpOpCode = 1; // Siehe Spec. 9.12.1
		}
	}
}
