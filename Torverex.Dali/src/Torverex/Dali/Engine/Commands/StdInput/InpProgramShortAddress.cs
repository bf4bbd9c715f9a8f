/*
 * Builds a DALI input command with two fixed leading bytes and the caller's address as the last
 * byte. The address is stored whole with no six-bit masking, unlike the single case in
 * InpInitialise.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpProgramShortAddress : DaliCommand
    {
        #region constructors
        public InpProgramShortAddress(byte address) : base(DaliProtocolType.DaliInput, QueryMode.Command, false,
            CommandPriority.Priority2, 0, 0x18)
        {
            Data2 = 0xC1;
            Data1 = 0x08;
            Data0 = address;
        }

        #endregion constructors
    }
}
