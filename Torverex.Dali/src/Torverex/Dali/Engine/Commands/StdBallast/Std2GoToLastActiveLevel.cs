using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// Sets light to the last known light output before last power-off
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2GoToLastActiveLevel : DaliCommand
    {
        /// <summary>
        /// This is protocol Std1 but the fifth base argument is 1, as in all Std2 classes, whereas
        /// the Std1 classes pass 0.
        /// </summary>
        public Std2GoToLastActiveLevel(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, false, CommandPriority.Priority3, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            // Opcode 0x0A sends no DTR data. Priority Three places it between the level steps and
            // the queries.
            this.StdOpCode = 0x0A;
        }
    }
}
