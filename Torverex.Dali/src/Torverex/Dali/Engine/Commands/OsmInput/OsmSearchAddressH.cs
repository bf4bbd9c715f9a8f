/*
 * Builds a Priority2 Command with Data2 177 and Data1 255, passing the caller's byte unchanged
 * into Data0. The M and L variants use 179 and 181.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmSearchAddressH : DaliCommand
    {
        public OsmSearchAddressH(byte data) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 177;
            Data1 = 255;
            Data0 = data;
        }
    }
}
