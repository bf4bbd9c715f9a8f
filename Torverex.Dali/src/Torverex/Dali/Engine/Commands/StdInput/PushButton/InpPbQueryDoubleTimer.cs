using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput.PushButton
{
	/// <summary>
	/// Query for one instance that expects a reply; it is not a configuration write, so the base
	/// flag is false.
	/// </summary>
	internal class InpPbQueryDoubleTimer : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse.</param>
		/// <param name="instanceAddress">Instanz-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		public InpPbQueryDoubleTimer(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.QueryWithExceptAnswer, false,
						 CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 12 reads the push button double timer; the answer arrives as the reply, not
			// through DTR0.
			this.InpOpCode = 12; // Siehe Spec. 9.12.12
		}
	}
}
