/*
 * Builds a target-less Command at Priority2 with Data2 171, Data1 255 and Data0 0. The third base
 * argument is false.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmWithdraw : DaliCommand
    {
        public OsmWithdraw() : base(DaliProtocolType.SyrovioInput, QueryMode.Command, false, CommandPriority.Priority2, 0, 24)
        {
            Data2 = 171;
            Data1 = 255;
            Data0 = 0;
        }
    }
}
