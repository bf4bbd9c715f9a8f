/*
 * Builds a standard-protocol command frame for one target. It is sent as a plain command at the
 * first priority level, and no reply is expected.
 */
using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Increases the actual dimming level by "stepsize"
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Up : DaliCommand
    {
        public Std1Up(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority1, 0, 16)
        {
            // The address byte depends on both addressType and address, so the same number can
            // reach different targets.
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            this.StdOpCode = 0x01;
        }
    }
}
