/*
 * Builds a DALI input command whose first two data bytes are fixed and whose last byte carries the
 * caller's value. It is sent as a plain command at priority three.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpDtr0: DaliCommand
    {
        #region constructors
        
        // Command 304 / 0xC1 0x30
        public InpDtr0(byte data) : base(DaliProtocolType.DaliInput, QueryMode.Command, false,
            CommandPriority.Priority3, 0, 0x18)
        {
            Data2 = 0xC1;
            Data1 = 0x30;
            Data0 = data;
        }

        #endregion constructors
    }
}
