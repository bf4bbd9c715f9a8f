/*
 * Generic base that keeps a repository of distributed objects in step with the system model's
 * device topology. Load and device-created events create objects, and deleted events remove them.
 * Connect, disconnect and address-attribute changes reconfigure an existing object. Every path
 * goes through the abstract hooks, so a subclass only supplies the repository operations and the
 * type filter. A static table turns system device types into the type names used when objects are
 * created.
 */
using System.Collections.Generic;
using System.Linq;
using Torverex.DistributedData;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Serial.Topology;


namespace Torverex.Sympholight.Devices
{
    public abstract class SystemModelObserver<T> : ShowTopologyObserver where T : DistributedObject
    {
        /// <summary>
        /// Keys are looked up with the key type's default equality. Each value must be one of the
        /// name constants, since it becomes the created object's type name.
        /// </summary>
        private static readonly Dictionary<ISystemDeviceType, string> _deviceTypeNameTranslation = new Dictionary<ISystemDeviceType, string>()
        {
            {SymplNodeTypes.SymplDmx, ENetDeviceTypeNames.SymplDmxNode},
            {SymplNodeTypes.SymplProDmx, ENetDeviceTypeNames.SymplDmxProNode},
            {SymplNodeTypes.SymplEpix, ENetDeviceTypeNames.SymplEpixNode},
            {SymplNodeTypes.SymplProEpix, ENetDeviceTypeNames.SymplEpixProNode},
            {SymplNodeTypes.SymplInput, ENetDeviceTypeNames.SymplAnalogIoNode},
            {SymplNodeTypes.SymplBridge, ENetDeviceTypeNames.SymplBridgeNode},
            {SymplNodeTypes.SymplDali, ENetDeviceTypeNames.SymplDaliNode},
            {SymplNodeTypes.SymplEBus, ENetDeviceTypeNames.SymplEBusNode },
            {SymplNodeTypes.SymplEssential, ENetDeviceTypeNames.SymplEssentialNode},
            {SymplNodeTypes.SymplPixel, ENetDeviceTypeNames.SymplPixelNode},
            {SymplNodeTypes.SymplPure, ENetDeviceTypeNames.SymplPureNode},
            {SymplNodeTypes.SymplRelay, ENetDeviceTypeNames.SymplRelayNode},
            {SymplNodeTypes.SymplSerial, ENetDeviceTypeNames.SymplSerialNode},
            {SymplNodeTypes.AlDot_SP, ENetDeviceTypeNames.AllegroDotPixelDistributor},
            {SymplNodeTypes.DotXlq, ENetDeviceTypeNames.DotXlqPixelDistributor},
            {LegacyENetControllerTypes.ButlerClassic, ENetDeviceTypeNames.ButlerClassic},
            {LegacyENetControllerTypes.ButlerPro, ENetDeviceTypeNames.ButlerProDmx},
            {LegacyENetControllerTypes.ButlerProepix, ENetDeviceTypeNames.ButlerProEpix},
            {LegacyENetControllerTypes.ButlerS2, ENetDeviceTypeNames.ButlerS2},
            {LegacyENetControllerTypes.ButlerXt, ENetDeviceTypeNames.ButlerXt},
            {LegacyENetControllerTypes.ButlerXt2, ENetDeviceTypeNames.ButlerXt2},
            {SerialRs485EndpointTypes.SerialModbusDevice, SerialDeviceTypeNames.SerialModbusDevice},
        };

        protected SystemModelObserver(ISystemModel model)
            : base(model)
        {
        }

        protected abstract void ConfigureDevice(T device, ISystemDevice systemDevice);
        protected abstract void CreateDevices(IEnumerable<ISystemDevice> devices);
        protected abstract void DeleteDevices(IEnumerable<ISystemDevice> devices);
        protected abstract void ClearRepository();
        protected abstract T GetObject(string identifier);
        protected abstract bool IsSupportedType(ISystemDevice device);

        protected override void LoadFromModel(UpdateCallerType callerType)
        {
            // Where is deferred, so Model.Devices is filtered lazily while CreateDevices iterates,
            // inside its bulk update.
            CreateDevices(Model.Devices.Where(IsSupportedType));
        }

        protected override void Clear()
        {
            ClearRepository();
        }

        protected override void OnDevicesCreated(ISystemDevice[] devices)
        {
            // Unsupported devices in the event are dropped before the repository sees them; the
            // same filter applies to deletion.
            CreateDevices(devices.Where(IsSupportedType));
        }

        protected override void OnDevicesDeleted(ISystemDevice[] devices)
        {
            DeleteDevices(devices.Where(IsSupportedType));
        }

        protected override void OnDeviceConnected(IBusRole role, IBusInterface busInterface)
        {
            // Connect and disconnect both reconfigure, so the live identifier is recomputed from
            // whatever address attribute the device currently has.
            if (IsSupportedType(busInterface.Device))
            {
                // May be null if the device has no stored object; this path has no null check, so
                // ConfigureDevice must tolerate null.
                var device = GetObject(busInterface.Device.ID.ToString());
                ConfigureDevice(device, busInterface.Device);
            }
        }

        protected override void OnDeviceDisconnected(IBusRole role, IBusInterface busInterface)
        {
            if (IsSupportedType(busInterface.Device))
            {
                var device = GetObject(busInterface.Device.ID.ToString());
                ConfigureDevice(device, busInterface.Device);
            }
        }

        protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
        {
            if (attribute.Owner is IBusInterface busInterface)
            {
                // On a bus interface, a MAC or unique ID change reconfigures the device.
                if (attribute.Descriptor == EthernetBusInterface.AttributeMac || attribute.Descriptor == SymplBusInterface.AttributeUniqueId)
                {
                    var device = busInterface.Device;
                    var configuredDevice = GetObject(device.ID.ToString());
                    // This path skips IsSupportedType, so the null check is what ignores devices
                    // that have no object in the repository.
                    if (configuredDevice != null)
                    {
                        ConfigureDevice(configuredDevice, device);
                    }
                }
            }
            else if (attribute.Owner is ISystemDevice systemDevice)
            {
                // A unique ID change reported on the system device itself also reconfigures it.
                if (attribute.Descriptor == SymplBusInterface.AttributeUniqueId)
                {
                    // Here the attribute's owner is the system device itself, so its own ID is the
                    // lookup key.
                    var configuredDevice = GetObject(systemDevice.ID.ToString());
                    if (configuredDevice != null)
                    {
                        ConfigureDevice(configuredDevice, systemDevice);
                    }
                }
            }
        }

        public static string DeviceTypeNameFromSystemDeviceType(ISystemDeviceType systemDeviceType)
        {
            string deviceTypeName;
            // For example, SymplNodeTypes.SymplDali yields "SYMPL dali Node", and any type without
            // an entry yields "Unknown". A null argument makes TryGetValue throw
            // ArgumentNullException.
            return _deviceTypeNameTranslation.TryGetValue(systemDeviceType, out deviceTypeName) ? deviceTypeName : "Unknown";
        }
    }
}
