/*
 * Builds a DALI input command with two fixed leading bytes and the caller's byte last, unmasked.
 * It is sent as a plain command at priority two.
 */
using Torverex.Dali.Engine.Data;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpSearchAddressH : DaliCommand
    {
        #region constructors

        public InpSearchAddressH(byte data) : base(DaliProtocolType.DaliInput,
            QueryMode.Command, false, CommandPriority.Priority2, 0, 0x18)

        {
            Data2 = 0xC1;
            Data1 = 0x05;
            Data0 = data;
        }

        #endregion constructors
    }
}
