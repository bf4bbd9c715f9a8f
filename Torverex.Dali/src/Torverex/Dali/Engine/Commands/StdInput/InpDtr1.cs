/*
 * Builds a DALI input command laid out like InpDtr0, with the caller's byte last. It differs only
 * in its fixed second byte and is sent as a plain command at priority three.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpDtr1: DaliCommand
    {
        #region constructors
        
        // Command 305 / 0xC1 0x31
        public InpDtr1(byte data) : base(DaliProtocolType.DaliInput, QueryMode.Command, false,
            CommandPriority.Priority3, 0, 0x18)
        {
            Data2 = 0xC1;
            Data1 = 0x31;
            Data0 = data;
        }

        #endregion constructors
    }
}
