/*
 * Builds a target-less Command at Priority5 with Data2 161, Data1 255 and Data0 0. The third base
 * argument is false.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmTerminate : DaliCommand
    {
        public OsmTerminate() : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority5, 0, 24)
        {
            Data2 = 161;
            Data1 = 255;
            Data0 = 0;
        }
    }
}
