/*
 * Lets a caller set or clear the dirty state of one property, picked out by its descriptor.
 */
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Devices.Contracts.Internal.Configuration.Sympholight
{
    public interface ILocalDeviceConfigurationSympholight
    {
        void SetIsPropertyDirty(PropertyDescriptorBase descriptor, bool isDirty);
    }
}
