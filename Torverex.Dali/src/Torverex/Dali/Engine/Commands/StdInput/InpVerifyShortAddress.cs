/*
 * Builds a DALI input-device query frame that carries the given address in its lowest data byte
 * and is queued at priority 2.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
	internal class InpVerifyShortAddress : DaliCommand
	{
		/// <summary>
		/// Konstruktor für das Objekt.
		/// </summary>
		public InpVerifyShortAddress(byte address)
			: base(DaliProtocolType.DaliInput, DaliCommand.QueryMode.QueryWithExceptAnswer,
						 false, CommandPriority.Priority2, 0, 24)
		{
			this.Data2 = 0xC1;
			this.Data1 = 0x09;
			// The address byte is passed through unchanged, and no range check happens here.
			this.Data0 = address;
		}
	}
}
