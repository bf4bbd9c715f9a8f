using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Responds with a backward frame with FEh for Byte#2, XFadeTime for Byte#1 and XFadeRate for Byte#0
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015.</see>
    internal class Std2QueryExtendedFadeTime : DaliCommand
    {
        /// <summary>
        /// This is a query with a reply. According to the summary, the answer is a multi-byte
        /// backward frame, so its parser must expect more than one byte.
        /// </summary>
        public Std2QueryExtendedFadeTime(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xA8 sits beside 0xA6 and 0xA7 in the Std2 query block.
            this.StdOpCode = 0xA8;
        }
    }
}
