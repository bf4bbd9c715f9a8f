/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 159, one above the High
 * variant's 158. The address handling is the same.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryConfigurationFeatureLow : DaliCommand
    {
        public OsmQueryConfigurationFeatureLow(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 159;
            // Matches the High variant, which also sets ResendQueryCountDown to 1.
            ResendQueryCountDown = 1;
        }
    }
}
