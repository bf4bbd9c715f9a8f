using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput.PushButton
{
	/// <summary>
	/// Query for one instance that expects a reply and reads the minimum the double timer may be
	/// set to.
	/// </summary>
	internal class InpPbQueryDoubleTimerMin : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse.</param>
		/// <param name="instanceAddress">Instanz-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		public InpPbQueryDoubleTimerMin(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.QueryWithExceptAnswer, false,
						 CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 13 reads the lower limit; check a value against it before writing it with
			// InpPbSetDoubleTimerByDtr0.
			this.InpOpCode = 13; // Siehe Spec. 9.12.13
		}
	}
}
