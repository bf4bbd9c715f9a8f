/*
 * Builds a device-level SyrovioInput query with Data1 192 and Data0 158. It pairs with
 * OsmQueryConfigurationFeatureLow, which differs only in Data0 being 159.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.OsmInput
{
    internal class OsmQueryConfigurationFeatureHigh : DaliCommand
    {
        public OsmQueryConfigurationFeatureHigh(DaliAddressType addressType, byte address) : base(DaliProtocolType.SyrovioInput, QueryMode.QueryWithExceptAnswer, false, CommandPriority.Priority5, 0, 24)
        {
            OsmAddressCode = GetAddressByte(addressType, address, true);
            Data1 = 192;
            Data0 = 158;
            // The High and Low feature queries both set ResendQueryCountDown to 1.
            ResendQueryCountDown = 1;
        }
    }
}
