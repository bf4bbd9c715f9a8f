using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	/// <summary>
	/// Zieht eine initialisierende Einheit zurück, setzt Suchadresse auf den Wert null.
  /// Siehe Spec. 9.4.11.
	/// </summary>
	internal class InpWithdraw : DaliCommand
	{
		/// <summary>
		/// Konstruktor für Objekt.
		/// </summary>
		public InpWithdraw()
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, false, CommandPriority.Priority2, 0, 24)
		{
			// Unaddressed special command, so the base flag is false; the first byte 0xC1 and the
			// second byte 0x04 select it.
			this.Data2 = 0xC1;
			this.Data1 = 0x04;
			this.Data0 = 0x00;
		}
	}
}
