using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Writes mode of operation for standard or manufacturer specific mode (0x55) to device memory/lamp driver
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2SetOperatingModeFromDtr0 : DaliCommand
    {
        /// <summary>
        /// The mode comes from DTR0. The DTR flag is not set, and the third base argument is true
        /// as for other configuration writes.
        /// </summary>
        public Std2SetOperatingModeFromDtr0(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority1, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0x23 is the setter whose query partner is opcode 0x9E.
            this.StdOpCode = 0x23;
        }
    }
}
