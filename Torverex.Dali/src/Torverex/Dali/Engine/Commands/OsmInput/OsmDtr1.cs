using Torverex.Devices.Contracts.Internal.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    /// <summary>
    /// DALI Device DTR1 Command specifies the command class 0xC3 and the command specific data byte Data0 which sets DTR1.
    /// </summary>
    /// <see cref="CodeManual">DALI Manual 2015</see>
    internal class OsmDtr1 : DaliCommand
    {
        /// <summary>
        /// This has the same layout as OsmDtr0. Only Data2 changes, so the three DTR loaders differ
        /// in a single byte.
        /// </summary>
        public OsmDtr1(byte data)
                : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority1, 0, 24)
        {
            // Data2 0xC3 is the DTR1 class. Keep it distinct from 0xA3 and 0xC5.
            Data2 = 0xC3;
            Data1 = 0xFF;
            Data0 = data;
        }
    }
}
