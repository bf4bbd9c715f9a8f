/*
 * Maps a system device type to its ENet2Configuration through a table filled once in the static
 * constructor. Its two entries differ only in SupportsEpix. A type without a matching dictionary
 * key gets a new default configuration on each call.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

namespace Torverex.Devices
{
	internal static class ENet2ConfigurationRule
	{

        private static readonly Dictionary<ISystemDeviceType, ENet2Configuration> s_Configurations;

        static ENet2ConfigurationRule()
        {
            s_Configurations = new Dictionary<ISystemDeviceType, ENet2Configuration>();

            s_Configurations[LegacyENetControllerTypes.ButlerPro] = new ENet2Configuration(true, true, true, false);

            s_Configurations[LegacyENetControllerTypes.ButlerProepix] = new ENet2Configuration(true, true, true, true);
        }

		internal static ENet2Configuration GetConfiguration(ISystemDeviceType systemDeviceType)
		{
            ENet2Configuration configuration;

            if (!s_Configurations.TryGetValue(systemDeviceType, out configuration))
            {
                configuration = new ENet2Configuration();
            }

			return configuration;
		}
	}
}
