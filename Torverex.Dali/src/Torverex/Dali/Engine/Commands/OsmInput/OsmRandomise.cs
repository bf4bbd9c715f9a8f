/*
 * Builds a Command with no target argument: Data2 167, Data1 255, Data0 0. Its third base argument
 * is true, as in OsmReset.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmRandomise : DaliCommand
    {
        public OsmRandomise() : base(DaliProtocolType.SyrovioInput, QueryMode.Command, true, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 167;
            Data1 = 255;
            Data0 = 0;
        }
    }
}
