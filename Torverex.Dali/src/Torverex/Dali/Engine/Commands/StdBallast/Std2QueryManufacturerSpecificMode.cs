using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Returns True if in manufacturer specific mode, otherwise returns False
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2QueryManufacturerSpecificMode : DaliCommand
    {
        /// <summary>
        /// This is a yes/no style query with a reply. It uses the same base parameters as the other
        /// Std2 queries.
        /// </summary>
        public Std2QueryManufacturerSpecificMode(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority4, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xA6 asks whether manufacturer-specific mode is active.
            this.StdOpCode = 0xA6;
        }
    }
}
