/*
 * Builds a parameterless DALI input query whose three data bytes are all fixed, so it takes no
 * address argument. Every instance carries the same frame, sent with QueryWithExceptAnswer at
 * priority two.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryShortAddress : DaliCommand
    {
        #region constructors

        public InpQueryShortAddress() : base(DaliProtocolType.DaliInput, QueryMode.QueryWithExceptAnswer, false,
            CommandPriority.Priority2, 0, 0x18)
        {
            Data2 = 0xC1;
            Data1 = 0x0A;
            Data0 = 0x00;
        }

        #endregion constructors
    }
}
