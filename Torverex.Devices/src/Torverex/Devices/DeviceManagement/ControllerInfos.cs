/*
 * Answers controller queries by reading the managed interfaces from a devices manager and turning
 * each into an IControllerInfo snapshot. Every query calls GetInterfaces afresh, so nothing is
 * cached and results reflect the manager's state at call time. The lookups by IP, ID and display
 * name return the first match in the manager's order or null, while the list queries return arrays
 * that are empty rather than null when nothing matches. Conversion goes through
 * ConvertToControllerInfo, which picks the device configuration and hands it to helpers that each
 * recognise a few configuration classes and yield null for the rest. Type filtering first expands
 * each requested filter into a de-duplicated list of system device types, then keeps interfaces
 * whose DeviceType is in that list.
 */
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Torverex.Devices.DeviceManagement
{
    /// <summary>
    /// Provides controller information access.
    /// </summary>
    public sealed class ControllerInfos : IControllerInfos
    {
        #region Private Members

        /// <summary>
        /// Source of the managed interfaces, held for the object's lifetime and queried on every
        /// call rather than cached.
        /// </summary>
        private readonly IDevicesManager _devicesManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="devicesManager">Devices manager</param>
        public ControllerInfos(IDevicesManager devicesManager)
        {
            // Failing fast here lets every later method use the manager without its own null
            // check.
            _devicesManager = devicesManager ?? throw new ArgumentNullException(nameof(devicesManager));
        }

        #endregion

        #region Implementation of IControllerInfos

        /// <inheritdoc cref="IControllerInfos.GetControllerInfos"/>
        public IControllerInfo[] GetControllerInfos()
        {
            // Filled in the manager's order, so the returned array keeps that order.
            IList<IControllerInfo> deviceConfigurations = new List<IControllerInfo>();

            var interfaces = _devicesManager.GetInterfaces();
            // A null interface collection yields an empty array, not null.
            if (interfaces != null)
            {
                foreach (var managedInterface in interfaces)
                {
                    // Every interface is converted whether online, available or in the project; no
                    // filtering happens here.
                    deviceConfigurations.Add(ConvertToControllerInfo(managedInterface));
                }
            }

            return deviceConfigurations.ToArray();
        }

        /// <inheritdoc cref="IControllerInfos.GetControllerInfoByIp"/>
        public IControllerInfo GetControllerInfoByIp(string ipAddress)
        {
            // Null or unparsable text fails TryParse and throws here, before any interface is
            // read.
            if (!System.Net.IPAddress.TryParse(ipAddress, out var ipAddressToCheck))
            {
                throw new FormatException($@"{ipAddress} is no valid IPV4 address");
            }

            foreach (var managedInterface in _devicesManager.GetInterfaces())
            {
                // Interfaces with no live device or no device configuration are skipped, since
                // there is no address to compare.
                var deviceConfig = managedInterface?.LiveDevice?.DeviceConfiguration;
                if (deviceConfig != null)
                {
                    // Uses the same helper as the conversion, so the match is against the value
                    // that ends up in IpAddress; for a SymplTrace configuration that is its
                    // reachable address.
                    var ip = GetIpAddress(deviceConfig);
                    // IPAddress.Equals compares parsed address values rather than text, and is
                    // false when the helper returned null.
                    if (ipAddressToCheck.Equals(ip))
                    {
                        // The first match in the manager's order wins; later interfaces with the
                        // same address are never looked at.
                        return ConvertToControllerInfo(managedInterface);
                    }
                }
            }

            // No interface carries this address, so the caller gets null rather than an exception.
            return null;
        }

        /// <inheritdoc cref="IControllerInfos.GetControllerInfoById"/>
        public IControllerInfo GetControllerInfoById(Guid id)
        {
            foreach (var managedInterface in _devicesManager.GetInterfaces())
            {
                // Matches on the interface's SystemDeviceID; the first match in manager order is
                // converted and returned, otherwise the loop ends and null is returned.
                if (managedInterface != null && managedInterface.SystemDeviceID != null && managedInterface.SystemDeviceID.Equals(id))
                {
                    return ConvertToControllerInfo(managedInterface);
                }
            }

            return null;
        }

        /// <inheritdoc cref="IControllerInfos.GetControllerInfoByDisplayName"/>
        public IControllerInfo GetControllerInfoByDisplayName(string displayName)
        {
            foreach (var managedInterface in _devicesManager.GetInterfaces())
            {
                if (managedInterface != null && managedInterface.DisplayName != null)
                {
                    // string.Equals(string) is ordinal and case-sensitive, so "Stage" does not
                    // match "stage", and a null displayName never matches.
                    if (managedInterface.DisplayName.Equals(displayName))
                    {
                        return ConvertToControllerInfo(managedInterface);
                    }
                }
            }

            return null;
        }

        /// <inheritdoc cref="IControllerInfos.GetControllerInfosByType"/>
        public IControllerInfo[] GetControllerInfosByType(params Torverex.Contracts.Devices.ControllerTypeFilter[] controllerTypeFilter)
        {
            // Types the requested filters expand to; stays empty when no filter is given.
            List<ISystemDeviceType> controllerSystemDeviceTypes = new List<ISystemDeviceType>();
            List<IControllerInfo> controllerInfos = new List<IControllerInfo>();

            bool useFilter = false;
            if (controllerTypeFilter != null)
            {
                // A null or empty filter array turns filtering off, so calling with no arguments
                // returns every interface.
                useFilter = controllerTypeFilter.Length > 0;
                for (int i = 0; i < controllerTypeFilter.Length; i++)
                {
                    // Each filter adds its types without duplicates, so Butler together with
                    // AllButlers still adds ButlerClassic once; an unhandled filter value throws
                    // here before any interface is read.
                    RegisterControllerTypeFilter((ControllerTypeFilter)controllerTypeFilter[i], ref controllerSystemDeviceTypes);
                }
            }

            foreach (var managedInterface in _devicesManager.GetInterfaces())
            {
                // Membership relies on the equality of the listed ISystemDeviceType instances.
                // Example: with AllDaliControllers the list is [Eth2Dali, SymplDali], so an
                // interface whose DeviceType is SymplDali is kept and one of type ButlerXt is
                // dropped.
                if (controllerSystemDeviceTypes.Contains(managedInterface.DeviceType) || !useFilter)
                {
                    // Kept interfaces are converted in the manager's order.
                    controllerInfos.Add(ConvertToControllerInfo(managedInterface));
                }
            }

            return controllerInfos.ToArray();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a <see cref="IManagedInterface"/> to a <see cref="IControllerInfo"/>
        /// </summary>
        /// <param name="managedInterface">Managed interface to convert</param>
        /// <returns><see cref="IControllerInfo"/></returns>
        public static IControllerInfo ConvertToControllerInfo(IManagedInterface managedInterface)
        {
            // Defaults for an interface that is neither an ENet live device nor in the project: no
            // update, empty type and manufacturer, and Guid.Empty as Id.
            bool isUpdateAvailable = false;
            bool isCriticalUpdate = false;
            string manufacturer = string.Empty;
            string type = string.Empty;
            IDeviceConfiguration deviceConfiguration = null;
            Guid id = Guid.Empty;

            // Only an ENet live device supplies a device configuration; for any other live device,
            // or none, deviceConfiguration stays null and the address, MAC, firmware, boot loader
            // and sensor fields come out null or empty.
            if (managedInterface.LiveDevice is IManagedENetInterface managedENetInterface)
            {
                // The same call also writes isCriticalUpdate, so both update flags come from one
                // query.
                isUpdateAvailable = managedENetInterface.IsFirmwareUpdateAvailable(out isCriticalUpdate, out IVersionNo newFirmwareVersion);
                deviceConfiguration = managedInterface.LiveDevice.DeviceConfiguration;
                // Type and manufacturer are first taken from the interface's detected device type.
                type = managedInterface.DeviceType.Name;
                manufacturer = managedInterface.DeviceType.ManufacturerDisplayName;
            }

            // When the interface belongs to the project, its project device's type overrides the
            // detected one for type and manufacturer, and its ID becomes the Id; otherwise Id
            // stays Guid.Empty.
            if (managedInterface.SystemDevice != null)
            {
                manufacturer = managedInterface.SystemDevice.Type.ManufacturerDisplayName;
                type = managedInterface.SystemDevice.Type.Name;
                id = managedInterface.SystemDevice.ID;
            }

            // Every configuration-derived field goes through a helper that accepts a null
            // configuration, so an interface without one still yields a complete object with those
            // fields null. IsInProject uses the same SystemDevice check as the override above.
            IControllerInfo controllerInfo = new ControllerInfo()
            {
                IsOnline = managedInterface.IsOnline,
                IsAvailable = managedInterface.IsAvailable,
                IsInProject = managedInterface.SystemDevice != null,
                IsInBootLoader = GetIsInBootLoader(deviceConfiguration),
                IsUpdateAvailable = isUpdateAvailable,
                IsCriticalUpdateAvailable = isCriticalUpdate,
                IpAddress = GetIpAddress(deviceConfiguration),
                MacAddress = GetMacAddress(deviceConfiguration),
                ConnectedTo = GetConnectedToAddress(deviceConfiguration),
                DisplayName = managedInterface.DisplayName,
                LiveName = managedInterface.LiveName,
                Type = type,
                Manufacturer = manufacturer,
                FirmwareVersion = GetFirmwareVersion(deviceConfiguration),
                Id = id,
                Sensors = GetSensors(deviceConfiguration)
            };

            return controllerInfo;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Expands one filter into the system device types it stands for: single filters add one
        /// type, SymplDmxPureNode adds two, and the All groups add several. The caller passes the
        /// same list for every filter of one query, so the types accumulate across filters.
        /// </summary>
        private static void RegisterControllerTypeFilter(ControllerTypeFilter controllerTypeFilter, ref List<ISystemDeviceType> controllerSystemDeviceTypes)
        {
            switch (controllerTypeFilter)
            {
                case ControllerTypeFilter.Butler:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerClassic, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.ButlerS2:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerS2, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.ButlerXt:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerXt, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.ButlerXt2:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerXt2, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.ButlerPro:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerPro, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.ButlerProEpix:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerProepix, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.Eth2Dali:
                    AddSystemTypeToList(LegacyENetControllerTypes.Eth2Dali, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.Lce2:
                    AddSystemTypeToList(TiUsbInterfaceTypes.Lce2, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.Lce3:
                    AddSystemTypeToList(TiUsbInterfaceTypes.Lce3, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplDmxNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplDmx, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplEpixNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplEpix, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplInputNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplInput, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplRelayNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplRelay, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplEbusNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplEBus, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplSerialNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplSerial, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplDaliNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplDali, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.DotXlqPixelDistributor:
                    AddSystemTypeToList(SymplNodeTypes.DotXlq, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.AlDotPxlDistributorSp:
                    AddSystemTypeToList(SymplNodeTypes.AlDot_SP, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.AlDotPxlDistributorMp:
                    AddSystemTypeToList(SymplNodeTypes.AlDot_MP, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.AlDotXsPxlDistributorSp:
                    AddSystemTypeToList(SymplNodeTypes.AlDotXS_SP, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.AlDotXsPxlDistributorMp:
                    AddSystemTypeToList(SymplNodeTypes.AlDotXS_MP, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplDmxProNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplProDmx, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplEpixProNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplProEpix, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplEssentialNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplEssential, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplEssential2Node:
                    AddSystemTypeToList(SymplNodeTypes.SymplEssential2, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplBridge:
                    AddSystemTypeToList(SymplNodeTypes.SymplBridge, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplFastDmxNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplFastDmx, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplDmxPureNode:
                    // Both the regular and the sales-sample Pure types count for this filter.
                    AddSystemTypeToList(SymplNodeTypes.SymplPure, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplPureSalesSample, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplPixelNode:
                    AddSystemTypeToList(SymplNodeTypes.SymplPixel, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.LocalSerialPort:
                    AddSystemTypeToList(LocalSerialPortType.LocalSerialPort, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.SymplTraceController:
                    AddSystemTypeToList(SymplTraceDeviceTypes.SymplTraceController, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.PixelDistributorPro8:
                    AddSystemTypeToList(SymplNodeTypes.PixelDistributorPro8, ref controllerSystemDeviceTypes);
                    break;
                // The six Butler types, the same set the six single Butler filters add one by one.
                case ControllerTypeFilter.AllButlers:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerClassic, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerS2, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerXt, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerXt2, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerPro, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerProepix, ref controllerSystemDeviceTypes);
                    break;
                // All sixteen Sympl node types; the Dot distributors and PixelDistributorPro8 are
                // not included here and are grouped under AllDotDistributors.
                case ControllerTypeFilter.AllSympls:
                    AddSystemTypeToList(SymplNodeTypes.SymplDmx, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplEpix, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplInput, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplRelay, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplEBus, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplSerial, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplDali, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplProDmx, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplProEpix, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplEssential, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplEssential2, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplPureSalesSample, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplFastDmx, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplBridge, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplPixel, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplPure, ref controllerSystemDeviceTypes);
                    break;
                case ControllerTypeFilter.AllDotDistributors:
                    AddSystemTypeToList(SymplNodeTypes.DotXlq, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.AlDot_SP, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.AlDot_MP, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.AlDotXS_SP, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.AlDotXS_MP, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.PixelDistributorPro8, ref controllerSystemDeviceTypes);
                    break;
                // The six Butler types plus ten Sympl types; unlike AllSympls it leaves out the
                // Input, Relay, EBus, Serial, Dali and sales-sample Pure types.
                case ControllerTypeFilter.AllBrisaBexlers:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerClassic, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerS2, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerXt, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerXt2, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerPro, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerProepix, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplDmx, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplEpix, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplProDmx, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplProEpix, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplEssential, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplEssential2, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplPure, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplFastDmx, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplBridge, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplPixel, ref controllerSystemDeviceTypes);
                    break;
                // Spans both families: the legacy Eth2Dali and the Sympl Dali node.
                case ControllerTypeFilter.AllDaliControllers:
                    AddSystemTypeToList(LegacyENetControllerTypes.Eth2Dali, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplDali, ref controllerSystemDeviceTypes);
                    break;
                // ButlerXt, ButlerXt2 and SymplEBus.
                case ControllerTypeFilter.AllEbusControllers:
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerXt, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(LegacyENetControllerTypes.ButlerXt2, ref controllerSystemDeviceTypes);
                    AddSystemTypeToList(SymplNodeTypes.SymplEBus, ref controllerSystemDeviceTypes);
                    break;
                default:
                    // Any value without a case, including values outside the enum, aborts the
                    // whole query. For an undefined value Enum.GetName returns null, so the
                    // message is just " is not handled!".
                    throw new InvalidEnumArgumentException(Enum.GetName(typeof(ControllerTypeFilter), controllerTypeFilter) +
                                                           " is not handled!");
            }
        }

        /// <summary>
        /// Appends only when absent, by the list's equality check, so the list behaves as a set
        /// kept in insertion order; this is what makes overlapping filters harmless.
        /// </summary>
        private static void AddSystemTypeToList(ISystemDeviceType systemDeviceType, ref List<ISystemDeviceType> systemDeviceTypes)
        {
            if (!systemDeviceTypes.Contains(systemDeviceType))
            {
                systemDeviceTypes.Add(systemDeviceType);
            }
        }

        /// <summary>
        /// Returns the firmware version text for the three configuration classes that carry one,
        /// and null for a null configuration or any other class. The two ENet2 classes store an
        /// IVersionNo that is formatted with ToString, while the SymplTrace class already stores a
        /// string.
        /// </summary>
        private static string GetFirmwareVersion(IDeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration == null)
            {
                return null;
            }
            else if (deviceConfiguration is ENet2DeviceConfigurationLegacy)
            {
                // Each ENet2 class defines its own SoftwareVersionProperty, so the check picks
                // which property descriptor to read.
                return deviceConfiguration.GetPropertyValue<IVersionNo>(ENet2DeviceConfigurationLegacy.SoftwareVersionProperty).ToString();
            }
            else if (deviceConfiguration is ENet2DeviceConfigurationSympl)
            {
                return deviceConfiguration.GetPropertyValue<IVersionNo>(ENet2DeviceConfigurationSympl.SoftwareVersionProperty).ToString();
            }
            else if (deviceConfiguration is SymplTraceControllerDeviceConfiguration)
            {
                return deviceConfiguration.GetPropertyValue<string>(SymplTraceControllerDeviceConfiguration.VersionProperty);
            }

            return null;
        }

        /// <summary>
        /// Collects every temperature and ECube sensor property of the configuration as a
        /// SensorInfo named by the property's Identifier, in GetProperties order. Other property
        /// types are skipped, and a null configuration gives an empty array, not null.
        /// </summary>
        private static ISensorInfo[] GetSensors(IDeviceConfiguration deviceConfiguration)
        {
            List<ISensorInfo> sensors = new List<ISensorInfo>();

            if (deviceConfiguration != null)
            {
                foreach (var propertyDescriptor in deviceConfiguration.GetProperties())
                {
                    // If it is a temperature sensor
                    if (propertyDescriptor is PropertyDescriptor<ENetTemperature> temperatureProperty)
                    {
                        // The typed descriptor lets GetPropertyValue return the typed value, which
                        // SensorInfo.From pairs with the identifier.
                        sensors.Add(SensorInfo.From(propertyDescriptor.Identifier, deviceConfiguration.GetPropertyValue(temperatureProperty)));
                    }
                    // Or a device sensor value
                    else if (propertyDescriptor is PropertyDescriptor<ENetECubeSensorValue> ecubeProperty)
                    {
                        sensors.Add(SensorInfo.From(propertyDescriptor.Identifier, deviceConfiguration.GetPropertyValue(ecubeProperty)));
                    }
                }
            }

            return sensors.ToArray();
        }

        /// <summary>
        /// Nullable result: true or false only for the two ENet2 configuration classes, each
        /// compared against the Bootloader value of its own runlevel enum; a null configuration or
        /// any other class, ENet1 included, gives null.
        /// </summary>
        private static bool? GetIsInBootLoader(IDeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration == null)
            {
                return null;
            }
            if (deviceConfiguration is ENet2DeviceConfigurationLegacy)
            {
                // The legacy class reports its runlevel with ENetDeviceInfoButlerXtRunlevel, the
                // Sympl class below with ECubeRunlevel, so each comparison uses its own enum.
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationLegacy.RunlevelProperty) == ENetDeviceInfoButlerXtRunlevel.Bootloader;
            }
            else if (deviceConfiguration is ENet2DeviceConfigurationSympl)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.RunlevelProperty) == ECubeRunlevel.Bootloader;
            }

            return null;
        }

        /// <summary>
        /// MAC address for the ENet1 and both ENet2 configuration classes; null for a null
        /// configuration and for any other class, SymplTrace included.
        /// </summary>
        private static PhysicalAddress GetMacAddress(IDeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration == null)
            {
                return null;
            }

            if (deviceConfiguration is ENet1DeviceConfiguration)
            {
                return deviceConfiguration.GetPropertyValue(ENet1DeviceConfiguration.MacAddressProperty);
            }
            else if (deviceConfiguration is ENet2DeviceConfigurationLegacy)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationLegacy.MacAddressProperty);
            }
            else if (deviceConfiguration is ENet2DeviceConfigurationSympl)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.MacAddressProperty);
            }

            return null;
        }

        /// <summary>
        /// Covers the ENet1, both ENet2 and the SymplTrace configuration classes, the last through
        /// its reachable address. GetControllerInfoByIp matches against exactly what this returns,
        /// so adding a class here also makes it findable by IP.
        /// </summary>
        private static IPAddress GetIpAddress(IDeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration == null)
            {
                return null;
            }

            if (deviceConfiguration is ENet1DeviceConfiguration)
            {
                return deviceConfiguration.GetPropertyValue(ENet1DeviceConfiguration.IpAddressProperty);
            }
            else if (deviceConfiguration is ENet2DeviceConfigurationLegacy)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationLegacy.IpAddressProperty);
            }
            else if (deviceConfiguration is ENet2DeviceConfigurationSympl)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            }
            else if (deviceConfiguration is SymplTraceControllerDeviceConfiguration)
            {
                // The SymplTrace class has no IpAddressProperty; its ReachableAddressProperty
                // stands in its place.
                return deviceConfiguration.GetPropertyValue(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);
            }

            return null;
        }

        /// <summary>
        /// Only the two ENet2 configuration classes report a connected-to address; a null
        /// configuration, ENet1 and SymplTrace all yield null.
        /// </summary>
        private static IPAddress GetConnectedToAddress(IDeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration == null)
            {
                return null;
            }

            if (deviceConfiguration is ENet2DeviceConfigurationLegacy)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationLegacy.ConnectedToIpAddressProperty);
            }
            else if (deviceConfiguration is ENet2DeviceConfigurationSympl)
            {
                return deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.ConnectedToIpAddressProperty);
            }

            return null;
        }

        #endregion
    }
}
