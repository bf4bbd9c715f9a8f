using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Device Query Command (send command class) : This operation must directly follow assignment of RA.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmProgramShortAddress : DaliCommand
    {
        /// <summary>
        /// This is a query type with a reply, unlike the other special commands. It uses the short
        /// address encoding in Data0.
        /// </summary>
        public OsmProgramShortAddress(byte address) :
                base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority1, 0, 24)
        {
            Data2 = 0xB7;
            Data1 = 0xFF;
            // The address is always encoded as a short address, whatever type the caller may have
            // in mind elsewhere.
            Data0 = this.GetAddressByte(DaliAddressType.Single, address, true);
        }
    }
}
