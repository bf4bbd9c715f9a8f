/*
 * Builds a fixed standard-protocol command frame. The constructor fills the address byte from the
 * caller's target and sets a constant opcode, and the frame is sent without waiting for a reply.
 */
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Set temporary wAF_Dimlevel to value PageAddress from DTR0
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8SetTemporaryWafDimlevel : DaliCommand
    {
        /// <summary>
        /// Takes only the target. The value itself is not a parameter and is not carried in this
        /// frame.
        /// </summary>
        public Std1Type8SetTemporaryWafDimlevel(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            this.StdOpCode = 0xEC;
        }
    }
}
