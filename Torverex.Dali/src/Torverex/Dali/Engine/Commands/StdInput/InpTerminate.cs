using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	/// <summary>
	/// Beendet eine im Gange befindliche Commissioning Phase und inaktiviert die iternen Variabeln. 
	/// Diese Kommando kann nach einem Reset sowie in einer MASTER unaufgeforderten Situation verwendet 
  /// werden, um interne Variabeln und die Konfiguration der DALI Ansteuerung zurück zu setzen.
  /// Siehe Spec. DALI Part 103, 9.5.1.
	/// </summary>
	/// <remarks>
	/// Verwendung im 'setup' mode wenn z.B. die 'address allocation' noch nicht abgeschlossen wurde
	/// und der Prozess auf dem Initiator abgebrochen wird.
	/// </remarks>
	internal class InpTerminate : DaliCommand
	{
		/// <summary>
		/// Konstruktor für das Objekt
		/// </summary>
		public InpTerminate()
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.Command, false, CommandPriority.Priority2, 0, 24)
		{
			// A special command has no device or instance address; the first byte 0xC1 and the
			// second byte select it, and the third byte 0x00 is unused.
			this.Data2 = 0xC1;
			this.Data1 = 0x00;
			this.Data0 = 0x00; /* Terminate. */
		}
	}
}
