/*
 * Builds a DALI input command with a fixed first byte and two caller bytes. The argument order is
 * reversed against the fields: data2 fills Data1 and data1 fills Data0.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpDtr1Dtr2 : DaliCommand
    {
        #region constructors
        
        public InpDtr1Dtr2(byte data1, byte data2) : base(DaliProtocolType.DaliInput, QueryMode.Command, false,
            CommandPriority.Priority3, 0, 0x18)
        {
            Data2 = 0xC9;
            Data1 = data2;
            Data0 = data1;
        }

        #endregion constructors
    }
}
