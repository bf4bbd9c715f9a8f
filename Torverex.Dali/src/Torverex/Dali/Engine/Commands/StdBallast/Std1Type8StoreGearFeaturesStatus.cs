using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Store the value encoded in DTR0 to bank 0 entry 'Gear Features/Status' (MCT) in Function or Device Memory
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8StoreGearFeaturesStatus : DaliCommand
    {
        /// <summary>
        /// The third base argument is true, as for the other Store* commands. This writes the gear
        /// features and status entry from DTR0, so DTR0 must be prepared beforehand.
        /// </summary>
        public Std1Type8StoreGearFeaturesStatus(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xF3 is the last member of the 0xF0 to 0xF3 store block. The address byte is
            // built the same way as for its neighbours.
            this.StdOpCode = 0xF3;
        }
    }
}
