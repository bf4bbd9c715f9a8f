/*
 * Builds the DaliInput command C1 33 plus one byte supplied by the caller, sent at Priority2 with
 * no answer expected.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpSendTestFrame : DaliCommand
    {

        #region constructors

        /// <summary>
        /// The third base argument is false, unlike commands such as InpRandomise and InpReset,
        /// which pass true.
        /// </summary>
        public InpSendTestFrame(byte data) : base(DaliProtocolType.DaliInput, QueryMode.Command, false,
            CommandPriority.Priority2, 0, 0x18)
        {
            // The caller's byte goes out unchanged after the fixed prefix C1 33.
            Data2 = 0xC1;
            Data1 = 0x33;
            Data0 = data;
        }

        #endregion constructors
    }
}
