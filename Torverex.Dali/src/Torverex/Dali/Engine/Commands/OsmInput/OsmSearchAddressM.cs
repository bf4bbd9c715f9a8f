/*
 * Builds a Priority2 Command with Data2 179 and Data1 255, with the caller's byte in Data0. Only
 * Data2 differs from the H and L variants.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmSearchAddressM : DaliCommand
    {
        public OsmSearchAddressM(byte data) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 179;
            Data1 = 255;
            Data0 = data;
        }
    }
}
