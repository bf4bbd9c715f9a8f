/*
 * Builds a DALI input command with a fixed first byte and two caller bytes. data1 lands in Data1
 * and data0 in Data0, each passed through without masking.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpDtr0Dtr1 : DaliCommand
    {
        #region constructors
        
        // Command 307 / 0xC7 
        public InpDtr0Dtr1(byte data0, byte data1) : base(DaliProtocolType.DaliInput, QueryMode.Command, false,
            CommandPriority.Priority3, 0, 0x18)
        {
            Data2 = 0xC7;
            Data1 = data1;
            Data0 = data0;
        }

        #endregion constructors
    }
}
