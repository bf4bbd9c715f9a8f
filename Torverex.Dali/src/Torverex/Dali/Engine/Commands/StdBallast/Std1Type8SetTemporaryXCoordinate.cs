using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Set X-coordinate to value PageAddress from DTR0 and DTR1
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8SetTemporaryXCoordinate : DaliCommand
    {
        /// <summary>
        /// The X coordinate is spread over two registers, so DTR0 and DTR1 must both hold the value
        /// before this frame goes out. Otherwise the gear reads stale register contents.
        /// </summary>
        public Std1Type8SetTemporaryXCoordinate(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xE0 is the X partner of 0xE1 for Y. The two differ in one bit, so keep them
            // paired when editing.
            this.StdOpCode = 0xE0;
        }
    }
}
