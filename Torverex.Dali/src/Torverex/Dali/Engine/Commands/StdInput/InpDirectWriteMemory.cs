/*
 * Builds a DALI input command from a fixed first byte plus the caller's offset and data bytes.
 * These are stored unchanged in Data1 and Data0, and every base setting is fixed.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpDirectWriteMemory : DaliCommand
    {

        #region constructors

        public InpDirectWriteMemory(byte offset, byte data) : base(DaliProtocolType.DaliInput,
            QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 0x18)

        {
            Data2 = 0xC5;
            Data1 = offset;
            Data0 = data;
        }

        #endregion constructors

    }
}
