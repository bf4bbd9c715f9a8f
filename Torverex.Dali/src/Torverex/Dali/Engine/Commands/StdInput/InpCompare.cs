/*
 * Builds a DALI input command whose three data bytes are all fixed, so every instance carries the
 * same frame. Query mode, priority and the remaining base arguments are passed to the base
 * constructor unchanged.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpCompare : DaliCommand
    {
        #region constructors

        public InpCompare() : base(DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false,
            CommandPriority.Priority2, 0, 0x18)

        {
            Data2 = 0xC1;
            Data1 = 0x03;
            Data0 = 0x00;
        }

        #endregion constructors
    }
}
