using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Device Query Command (send command class) : This command is used in conjunction with DAliAddr1 Set search DTR0 command.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmPhysicalSelection : DaliCommand
    {
        /// <summary>
        /// This has no address parameter. Data2 holds a special command, and the whole frame is
        /// fixed.
        /// </summary>
        public OsmPhysicalSelection() :
         base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority1, 0, 24)
        {
            // Data2 0xBD is the physical selection command. Data1 and Data0 are fixed filler
            // values.
            Data2 = 0xBD;
            Data1 = 0xFF;
            Data0 = 0x00;
        }
    }
}
