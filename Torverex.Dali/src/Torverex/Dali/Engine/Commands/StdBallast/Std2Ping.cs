using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// If AddressByte is fixed to 0xAD it's never send to a control gear.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2Ping : DaliCommand
    {
        /// <summary>
        /// No device answers a ping, so it is sent as a plain command. It has no address parameter;
        /// the frame is fixed, so every instance is identical.
        /// </summary>
        public Std2Ping()
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority2, 1, 16)
        {
            // Address byte 0xAD is fixed, and the class summary says such frames never reach
            // control gear.
            this.StdAddressCode = 0xAD;
            this.StdOpCode = 0x00;
        }
    }
}
