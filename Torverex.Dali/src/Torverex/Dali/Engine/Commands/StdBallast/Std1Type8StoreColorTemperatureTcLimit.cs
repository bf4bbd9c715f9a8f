using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Store the value encoded in DTR0 to Memory Bank 0 (MCT) in Function or Device Memory
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8StoreColorTemperatureTcLimit : DaliCommand
    {
        /// <summary>
        /// The third base argument is true, as for the other Store* commands that write to memory
        /// bank 0. The value comes from DTR0, which must be loaded first.
        /// </summary>
        public Std1Type8StoreColorTemperatureTcLimit(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xF2 is one of the store group 0xF0 to 0xF3. Each member differs only in its
            // last opcode nibble.
            this.StdOpCode = 0xF2;
        }
    }
}
