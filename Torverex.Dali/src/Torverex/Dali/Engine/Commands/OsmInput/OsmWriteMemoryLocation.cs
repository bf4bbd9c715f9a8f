/*
 * Builds a Priority2 Command with Data2 199 and Data1 255, copying the caller's byte into Data0.
 * It takes no address or channel.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmWriteMemoryLocation : DaliCommand
    {
        public OsmWriteMemoryLocation(byte data) : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 199;
            Data1 = 255;
            Data0 = data;
        }
    }
}
