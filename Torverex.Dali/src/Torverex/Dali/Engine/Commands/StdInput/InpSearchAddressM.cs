/*
 * Builds the DaliInput command C1 06 followed by the caller's byte, sent at Priority2 with no
 * answer expected.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpSearchAddressM : DaliCommand
    {
        #region constructors

        public InpSearchAddressM(byte data) : base(DaliProtocolType.DaliInput,
            QueryMode.Command, false, CommandPriority.Priority2, 0, 0x18)

        {
            // Middle byte of the search address, placed in Data0.
            Data2 = 0xC1;
            Data1 = 0x06;
            // No mask or range check applies here, so any byte from 0 to 255 goes into the frame
            // unchanged.
            Data0 = data;
        }

        #endregion constructors
    }
}
