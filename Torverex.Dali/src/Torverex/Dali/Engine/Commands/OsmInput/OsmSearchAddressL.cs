/*
 * Builds a Priority2 Command with Data2 181 and Data1 255, placing the caller's byte in Data0. It
 * sits with the H and M variants at 177 and 179.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmSearchAddressL : DaliCommand
    {
        public OsmSearchAddressL(byte data) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 181;
            Data1 = 255;
            Data0 = data;
        }
    }
}
