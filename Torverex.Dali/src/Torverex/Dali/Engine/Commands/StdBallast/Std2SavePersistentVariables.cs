using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdBallast
{
    /// <summary>
    /// All variables that are saved with this command in the control gear are kept saved even after mains power cycle.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class Std2SavePersistentVariables : DaliCommand
    {
        /// <summary>
        /// The third base argument is true and the DTR flag is set, even though the summary
        /// describes no DTR value.
        /// </summary>
        public Std2SavePersistentVariables(DaliAddressType addressType, byte address)
                : base(DaliProtocolType.DaliStandard, QueryMode.Command, true, CommandPriority.Priority3, 1, 16)
        {
            this.StdAddressCode = this.GetAddressByte(addressType, address, true);
            this.StdOpCode = 0x22;
            // The DTR flag is set here, while the similar extended fade and operating mode setters
            // below leave it unset.
            this.IsUsingDtr = true;
        }
    }
}
