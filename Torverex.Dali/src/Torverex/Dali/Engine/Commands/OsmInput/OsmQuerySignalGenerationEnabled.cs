/*
 * Builds an addressed SyrovioInput query frame that expects an answer, using the shared 192 opcode
 * in Data1 with a query-specific Data0.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQuerySignalGenerationEnabled : DaliCommand
    {
        public OsmQuerySignalGenerationEnabled(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            // No resend count is set here, so the base default applies, unlike the queries that
            // set one.
            Data0 = 147;
        }
    }
}
