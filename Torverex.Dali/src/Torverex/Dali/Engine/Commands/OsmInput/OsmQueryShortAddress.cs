/*
 * Builds a Priority2 query that takes no target. It fills Data2 with 187, Data1 with 255 and Data0
 * with 0 instead of setting OsmAddressCode.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryShortAddress : DaliCommand
    {
        public OsmQueryShortAddress() : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 187;
            Data1 = 255;
            Data0 = 0;
        }
    }
}
