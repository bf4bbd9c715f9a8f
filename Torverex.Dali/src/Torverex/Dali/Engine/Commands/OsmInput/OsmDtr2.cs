using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command class specifier (addr1 is 0xFF which sets Command Class 0xC5), and data0 is the command specific data value (e.g. Set search DTR2) which sets C.Data Transfer Registers opcode 0x20. 
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmDtr2 : DaliCommand
    {
        /// <summary>
        /// This is the third DTR loader. It is unaddressed, Data1 is fixed at 0xFF, and the value
        /// goes in Data0 unchanged.
        /// </summary>
        public OsmDtr2(byte data)
                    : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority1, 0, 24)
        {
            // Data2 0xC5 is the DTR2 class. A mix-up here would load the wrong register without
            // any error.
            Data2 = 0xC5;
            Data1 = 0xFF;
            Data0 = data;
        }
    }
}
