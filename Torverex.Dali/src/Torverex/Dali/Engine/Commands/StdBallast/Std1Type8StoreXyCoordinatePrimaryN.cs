using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Store the value encoded in DTR0 and DTR1 to Memory Bank 0 (MCT) and defines x,y colour coordinate of primary N
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std1Type8StoreXyCoordinatePrimaryN : DaliCommand
    {
        /// <summary>
        /// The x,y coordinate needs two bytes, so DTR0 and DTR1 must both hold the value. The third
        /// base argument is true, matching the other store commands.
        /// </summary>
        public Std1Type8StoreXyCoordinatePrimaryN(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority4, 0, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0xF1 sits directly after the TY primary store at 0xF0.
            this.StdOpCode = 0xF1;
        }
    }
}
