/*
 * Builds a DALI input command shaped like InpDtr0 and InpDtr1, sharing their first byte. It has
 * its own fixed second byte and puts the caller's value last.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpDtr2: DaliCommand
    {
        #region constructors
        
        public InpDtr2(byte data) : base(DaliProtocolType.DaliInput, QueryMode.Command, false,
            CommandPriority.Priority3, 0, 0x18)
        {
            Data2 = 0xC1;
            Data1 = 0x32;
            Data0 = data;
        }

        #endregion constructors
    }
}
