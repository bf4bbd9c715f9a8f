using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput.Absolute
{
	/// <summary>
	/// Query for one absolute input instance that expects a reply and reads its deadtime timer.
	/// </summary>
	internal class InpAbQueryDeadtimeTimer : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		/// <param name="addressType">Typ der DALI-Adresse (free, short oder broadcast).</param>
		/// <param name="address">Optionale DALI-Adresse. Bei Bedarf muss der Aufrufer die DALI-Adresse ergänzen.</param>
		/// <param name="instanceAddress">Instanz-Adresse.</param>
		public InpAbQueryDeadtimeTimer(DaliAddressType addressType, byte address, byte instanceAddress)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.QueryWithExceptAnswer, false,
						 CommandPriority.Priority4 /* Configuration Command. */, 0, 24)
		{
			this.InpAddressCode = GetAddressByte(addressType, address);
			this.InpInstanceCode = GetInpInstanceByte(DaliInpInstanceAddressType.InstanceNumber, instanceAddress);
			// Opcode 29 also appears as start quiescent mode, which uses the all-instances code;
			// here the individual instance code sets them apart.
			this.InpOpCode = 29; // Siehe Spec. 9.12.29
		}
	}
}
