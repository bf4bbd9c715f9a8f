/*
 * Holds the configured-device system model observer that the container supplies to the
 * constructor, and keeps it reachable through one read-only property.
 */
using Torverex.Sympholight.Devices;

namespace SympholightCore
{
    public class SystemModelObservers
    {
        public SystemModelObservers(ConfiguredDeviceSystemModelObserver configuredDeviceSystemModelObserver)
        {
            ConfiguredDeviceSystemModelObserver = configuredDeviceSystemModelObserver;
        }

        public ConfiguredDeviceSystemModelObserver ConfiguredDeviceSystemModelObserver { get; }
    }
}
