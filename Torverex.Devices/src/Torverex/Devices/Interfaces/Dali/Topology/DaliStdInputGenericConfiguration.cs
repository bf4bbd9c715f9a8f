/*
 * Configuration for a generic DALI input instance: it adds no properties of its own, so it carries
 * only the poll rate, resolution, priority and event filter registered by
 * DaliStdInputInstanceConfiguration.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Base.Devices;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    public class DaliStdInputGenericConfiguration : DaliStdInputInstanceConfiguration
    {
        readonly ILiveDaliInputGeneric thisConfigurable;

        internal DaliStdInputGenericConfiguration(ILiveDaliInputGeneric configurable, string category, StringPropertyDescriptor label) : base(configurable, category, label)
        {
            this.thisConfigurable = configurable;
        }
    }
}
