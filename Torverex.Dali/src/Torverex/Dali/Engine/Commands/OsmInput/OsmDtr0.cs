using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// ISC Command class specifier (addr1 is 0xFF which sets Command Class 0xA3), and data0 is the command specific data value (e.g. Set search DTR1) which sets C.Data Transfer Registers opcode 0x20.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmDtr0 : DaliCommand
    {
        /// <summary>
        /// This has no address parameter. Data2 names the DTR0 special command, Data1 is fixed at
        /// 0xFF, and the raw value goes in Data0.
        /// </summary>
        public OsmDtr0(byte data)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority1, 0, 24)
        {
            // Data2 0xA3 is the DTR0 class, alongside 0xC3 for DTR1 and 0xC5 for DTR2.
            Data2 = 0xA3;
            Data1 = 0xFF;
            Data0 = data;
        }
    }
}
