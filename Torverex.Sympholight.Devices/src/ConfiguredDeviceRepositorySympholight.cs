/*
 * Keeps a distributed repository of ConfiguredDeviceSympholight objects, keyed by the system
 * device ID string, and lets the model observer add, remove, look up and clear them. Batch
 * creation and deletion run between StartBulkUpdate and EndBulkUpdate. Each new object is
 * configured and committed from its system device straight away.
 */
using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Model.Devices;


namespace Torverex.Sympholight.Devices
{
    public class ConfiguredDeviceRepositorySympholight : ConfiguredDeviceRepository
    {
        readonly IDevicesManager _devicesManager;

        public ConfiguredDeviceRepositorySympholight(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, IDevicesManager devicesManager) : base(instanceRepositoryPool, functionRepositories, false)
        {
            _devicesManager = devicesManager;
        }

        /// <summary>
        /// Overrides the base factory so objects are built as ConfiguredDeviceSympholight holding
        /// the devices manager, which is the type GetDevice and CreateDevice cast to.
        /// </summary>
        protected override ConfiguredDevice Construct(string type, string identifier)
        {
            return new ConfiguredDeviceSympholight(this, type, identifier, _devicesManager);
        }

        /// <summary>
        /// Re-exposes the base Clear as internal so
        /// ConfiguredDeviceSystemModelObserver.ClearRepository can call it.
        /// </summary>
        internal new void Clear()
        {
            base.Clear();
        }

        public ConfiguredDeviceSympholight GetDevice(string identifier)
        {
            // The as-cast yields null whenever the stored object is not a
            // ConfiguredDeviceSympholight, so callers must expect null.
            return GetObject(identifier) as ConfiguredDeviceSympholight;
        }

        public void DeleteDevices(IEnumerable<ISystemDevice> devices)
        {
            StartBulkUpdate();
            // The finally block ends the bulk update even if a deletion throws, so the repository
            // is not left mid-batch.
            try
            {
                foreach (var device in devices)
                {
                    // Uses the same ID.ToString() key that CreateDevice assigns and GetDevice
                    // looks up.
                    DeleteObject(device.ID.ToString());
                }
            }
            finally
            {
                EndBulkUpdate();
            }
        }

        public void CreateDevices(IEnumerable<ISystemDevice> devices)
        {
            StartBulkUpdate();
            try
            {
                foreach (var device in devices)
                {
                    CreateDevice(device);
                }
            }
            finally
            {
                EndBulkUpdate();
            }
        }

        void CreateDevice(ISystemDevice systemDevice)
        {
            // Types with no entry in the translation table are created under the name "Unknown".
            // The direct cast throws if a non-null object of another type comes back. The ?. on
            // the next line only covers a null result.
            var newDevice = (ConfiguredDeviceSympholight)CreateObject(SystemModelObserver<ConfiguredDeviceSympholight>.DeviceTypeNameFromSystemDeviceType(systemDevice.Type), systemDevice.ID.ToString());
            newDevice?.Configure(systemDevice, true);
        }
    }
}
