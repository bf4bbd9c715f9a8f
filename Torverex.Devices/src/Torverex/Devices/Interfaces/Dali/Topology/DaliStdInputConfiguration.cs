/*
 * Abstract root for standard DALI input configurations: it tags every subclass with
 * DaliProtocolType.DaliInput when passing the configurable, category and label on to
 * DaliDeviceConfiguration.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
    public abstract class DaliStdInputConfiguration : DaliDeviceConfiguration
    {
        readonly ILiveDaliInput configurable;

        internal DaliStdInputConfiguration(ILiveDaliInput configurable, string category, StringPropertyDescriptor label) : base(configurable, DaliProtocolType.DaliInput, category, label)
        {
            this.configurable = configurable;
        }
    }
}
