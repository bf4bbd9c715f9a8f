/*
 * Answers device lookups over the interfaces that an IDevicesManager holds: by display name, IP
 * address, id or controller info, by controller type filter, or all of them at once. Each lookup
 * calls devicesManager.GetInterfaces() again and passes matches through ConvertDev. ConvertDev
 * wraps an interface only when its live device is an IManagedENetInterface; for any other
 * interface it returns null, which single lookups return as is and list lookups drop. Type
 * filtering first expands each ControllerTypeFilter into a de-duplicated list of
 * ISystemDeviceType, then keeps interfaces whose DeviceType is in that list. The two replacement
 * switches only write a flag on a configuration object resolved at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using Torverex.Base;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Autofac;
using Torverex.Devices;

namespace Torverex.Devices.DeviceManagement
{
    /// <summary>
    /// Holds no device state of its own: every result is rebuilt from the manager's current
    /// interface list on each call.
    /// </summary>
    public class Devices : IDevices
    {
        /// <summary>
        /// Source of the interface list that every lookup enumerates; guaranteed non-null by the
        /// constructor.
        /// </summary>
        private readonly IDevicesManager devicesManager;
        /// <summary>
        /// Shared configuration resolved from the main lifetime scope; only the automatic
        /// replacement flag is touched here.
        /// </summary>
        private readonly ISympholightConfigurationInternal configuration;

        /// <summary>
        /// The manager is checked for null, but the configuration comes from IoC.MainLifetimeScope,
        /// so that container must be built and able to resolve ISympholightConfigurationInternal
        /// before an instance is created.
        /// </summary>
        public Devices(IDevicesManager devicesManager)
        {
            if (devicesManager == null) throw new ArgumentNullException(nameof(devicesManager));

            this.devicesManager = devicesManager;
            configuration = IoC.MainLifetimeScope.Resolve<ISympholightConfigurationInternal>();
        }

        /// <summary>
        /// Only sets the flag; what changes as a result depends on the code that reads
        /// IsAutomaticNodeReplacementEnabled.
        /// </summary>
        public void EnableAutomaticDeviceReplacement()
        {
            configuration.IsAutomaticNodeReplacementEnabled = true;
        }

        public void DisableAutomaticDeviceReplacement()
        {
            configuration.IsAutomaticNodeReplacementEnabled = false;
        }

        /// <summary>
        /// Returns at the first interface whose DisplayName matches with string.Equals, which is
        /// ordinal and case-sensitive. If that interface has no ENet live device, the result is
        /// null even when a later interface has the same name. A null displayName never matches,
        /// because Equals(null) is false.
        /// </summary>
        public IDevice GetDeviceByDisplayName(string displayName)
        {
            foreach (var dev in devicesManager.GetInterfaces())
            {
                if (dev != null && dev.DisplayName != null && dev.DisplayName.Equals(displayName))
                    return ConvertDev(dev);
            }

            return null;
        }

        /// <summary>
        /// Throws FormatException for any string IPAddress.TryParse rejects, before enumerating any
        /// interface. Otherwise returns the first interface whose configured address equals the
        /// parsed one.
        /// </summary>
        public IDevice GetDeviceByIp(string ip)
        {
            IPAddress ipAddress;
            if (!IPAddress.TryParse(ip, out ipAddress))
                throw new FormatException("The value of parameter \"ip\" is not a valid IPv4 or IPv6 address (" + ip + ").");

            foreach (var dev in devicesManager.GetInterfaces())
            {
                // The null-conditional chain skips null entries and interfaces that have no live
                // device or no configuration.
                IDeviceConfiguration deviceConfiguration = dev?.LiveDevice?.DeviceConfiguration;
                if (deviceConfiguration != null)
                {
                    IPAddress devIpAddress = ConvertDev(deviceConfiguration);
                    if (ipAddress.Equals(devIpAddress))
                        return ConvertDev(dev);
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan in GetInterfaces order; the first interface whose SystemDeviceID equals id
        /// is converted and returned, even if the conversion yields null.
        /// </summary>
        public IDevice GetDeviceById(Guid id)
        {
            foreach (var dev in devicesManager.GetInterfaces())
            {
                if(dev != null && dev.SystemDeviceID != null)
                    if (dev.SystemDeviceID.Equals(id))
                        return ConvertDev(dev);
            }
            return null;
        }

        /// <summary>
        /// Compares controllerInfo.Id with the interface's SystemDevice.ID, not with
        /// SystemDeviceID. controllerInfo is dereferenced as soon as an interface with a
        /// SystemDevice is reached, so a null argument fails there. Unlike the lookups above, this
        /// one tolerates a null interface array.
        /// </summary>
        public IDevice GetDeviceByControllerInfo(IControllerInfo controllerInfo)
        {
            IManagedInterface[] devices = devicesManager.GetInterfaces();
            if (devices != null)
            {
                foreach (IManagedInterface iManagedInterface in devices)
                {
                    ISystemDevice systemDevice = iManagedInterface.SystemDevice;
                    if (systemDevice != null && controllerInfo.Id == systemDevice.ID)
                        return ConvertDev(iManagedInterface);
                }
            }
            return null;
        }

        /// <summary>
        /// A null or empty filter returns every convertible device. Otherwise the filters are
        /// combined as a union. Example: passing AllDaliControllers builds {Eth2Dali, SymplDali},
        /// and only interfaces of those two types that also convert to an ENet device are returned.
        /// </summary>
        public IDevice[] GetDevicesByType(params Torverex.Contracts.Devices.ControllerTypeFilter[] deviceTypeFilter)
        {
            List<ISystemDeviceType> foundDevTypes = new List<ISystemDeviceType>();
            List<IDevice> foundDevs = new List<IDevice>();

            // Decides between "no filtering" and "match the list"; a filter that expands to types
            // no interface has still counts as defined, and then the result is empty.
            bool deviceTypeFilterDefined = false;

            if (deviceTypeFilter != null)
            {
                deviceTypeFilterDefined = deviceTypeFilter.Length > 0;
                for (int i = 0; i < deviceTypeFilter.Length; i++)
                {
                    // Expansion runs before any interface is read, so an unsupported filter value
                    // throws before any result is built.
                    AddDevTypeByFilter((ControllerTypeFilter)deviceTypeFilter[i], ref foundDevTypes);
                }
            }

            foreach (IManagedInterface dev in devicesManager.GetInterfaces())
            {
                // Interfaces are kept in GetInterfaces order; duplicate filter entries cannot
                // duplicate devices, because each interface is visited once.
                if (foundDevTypes.Contains(dev.DeviceType) || !deviceTypeFilterDefined)
                {
                    IDevice device = ConvertDev(dev);
                    // Interfaces without an ENet live device convert to null and are left out
                    // instead of appearing as null entries.
                    if (device != null)
                    {
                        foundDevs.Add(device);
                    }
                }
            }
            return foundDevs.ToArray();
        }

        /// <summary>
        /// Returns an empty array when the manager returns null or when no interface converts;
        /// otherwise one new wrapper per convertible interface.
        /// </summary>
        public IDevice[] GetDevices()
        {
            IList<IDevice> foundDevs = new List<IDevice>();
            IManagedInterface[] devices = devicesManager.GetInterfaces();
            if (devices != null)
            {
                foreach (IManagedInterface iManagedInterface in devices)
                {
                    IDevice device = ConvertDev(iManagedInterface);
                    if (device != null)
                        foundDevs.Add(device);
                }
            }
            return foundDevs.ToArray();
        }

        /// <summary>
        /// Same scan as GetDevices, but keeps only converted devices that implement IENetDevice;
        /// the as cast turns everything else into null, which is then skipped.
        /// </summary>
        public IENetDevice[] GetENetDevices()
        {
            IList<IENetDevice> foundDevs = new List<IENetDevice>();
            IManagedInterface[] devices = devicesManager.GetInterfaces();
            if (devices != null)
            {
                foreach (IManagedInterface iManagedInterface in devices)
                {
                    IENetDevice device = ConvertDev(iManagedInterface) as IENetDevice;
                    if (device != null)
                        foundDevs.Add(device);
                }
            }
            return foundDevs.ToArray();
        }

        /// <summary>
        /// Builds a new ENetDevice on every call, so two lookups of the same interface give two
        /// distinct wrapper objects. The controller info is computed from the managed interface via
        /// ControllerInfos.ConvertToControllerInfo. Returns null when the live device is not an
        /// IManagedENetInterface.
        /// </summary>
        private static IDevice ConvertDev(IManagedInterface device)
        {
            IDevice deviceImpl = null;

            IManagedENetInterface managedENetInterface = device.LiveDevice as IManagedENetInterface;
            if (managedENetInterface != null)
            {
                deviceImpl = new ENetDevice(managedENetInterface, ControllerInfos.ConvertToControllerInfo(device));
            }

            return deviceImpl;
        }

        /// <summary>
        /// Selects which property holds the address according to the concrete configuration type;
        /// SymplTrace controllers use their reachable address. The checks run in order and "is"
        /// also matches derived types, so the first matching branch wins. Unknown types and null
        /// give null.
        /// </summary>
        private static IPAddress ConvertDev(IDeviceConfiguration deviceConfiguration)
        {
            if (deviceConfiguration == null)
                return null;

            if (deviceConfiguration is ENet1DeviceConfiguration)
                return deviceConfiguration.GetPropertyValue<IPAddress>(ENet1DeviceConfiguration.IpAddressProperty);
            if (deviceConfiguration is ENet2DeviceConfigurationLegacy)
                return deviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationLegacy.IpAddressProperty);
            if (deviceConfiguration is ENet2DeviceConfigurationSympl)
                return deviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.IpAddressProperty);
            if (deviceConfiguration is SymplTraceControllerDeviceConfiguration)
                return deviceConfiguration.GetPropertyValue<IPAddress>(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty);

            return null;
        }

        /// <summary>
        /// Expands one filter into concrete device types and appends them to the shared list. Group
        /// filters add several types, and AddDevTypeToLst prevents repeats, so passing Butler
        /// together with AllButlers still yields ButlerClassic only once.
        /// </summary>
        private static void AddDevTypeByFilter(ControllerTypeFilter filter, ref List<ISystemDeviceType> devTypes)
        {
            switch (filter)
            {
                #region Controllers
                case ControllerTypeFilter.Butler:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerClassic, ref devTypes);
                    break;
                case ControllerTypeFilter.ButlerS2:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerS2, ref devTypes);
                    break;
                case ControllerTypeFilter.ButlerXt:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerXt, ref devTypes);
                    break;
                case ControllerTypeFilter.ButlerXt2:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerXt2, ref devTypes);
                    break;
                case ControllerTypeFilter.ButlerPro:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerPro, ref devTypes);
                    break;
                case ControllerTypeFilter.ButlerProEpix:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerProepix, ref devTypes);
                    break;
                case ControllerTypeFilter.Eth2Dali:
                    AddDevTypeToLst(LegacyENetControllerTypes.Eth2Dali, ref devTypes);
                    break;
                case ControllerTypeFilter.Lce2:
                    // The LCE entries map to TiUsb interface types rather than to ENet or Sympl
                    // node types.
                    AddDevTypeToLst(TiUsbInterfaceTypes.Lce2, ref devTypes);
                    break;
                case ControllerTypeFilter.Lce3:
                    AddDevTypeToLst(TiUsbInterfaceTypes.Lce3, ref devTypes);
                    break;
                #endregion
                #region Nodes
                case ControllerTypeFilter.SymplDmxNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplDmx, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplEpixNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplEpix, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplInputNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplInput, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplRelayNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplRelay, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplEbusNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplEBus, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplSerialNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplSerial, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplDaliNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplDali, ref devTypes);
                    break;
                case ControllerTypeFilter.DotXlqPixelDistributor:
                    AddDevTypeToLst(SymplNodeTypes.DotXlq, ref devTypes);
                    break;
                case ControllerTypeFilter.AlDotPxlDistributorSp:
                    AddDevTypeToLst(SymplNodeTypes.AlDot_SP, ref devTypes);
                    break;
                case ControllerTypeFilter.AlDotPxlDistributorMp:
                    AddDevTypeToLst(SymplNodeTypes.AlDot_MP, ref devTypes);
                    break;
                case ControllerTypeFilter.AlDotXsPxlDistributorSp:
                    AddDevTypeToLst(SymplNodeTypes.AlDotXS_SP, ref devTypes);
                    break;
                case ControllerTypeFilter.AlDotXsPxlDistributorMp:
                    AddDevTypeToLst(SymplNodeTypes.AlDotXS_MP, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplDmxProNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplProDmx, ref devTypes);
                    break;
                // This filter adds two types, so the sales sample variant is matched whenever the
                // Pure node is requested.
                case ControllerTypeFilter.SymplDmxPureNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplPure, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplPureSalesSample, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplEpixProNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplProEpix, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplEssentialNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplEssential, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplEssential2Node:
                    AddDevTypeToLst(SymplNodeTypes.SymplEssential2, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplBridge:
                    AddDevTypeToLst(SymplNodeTypes.SymplBridge, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplFastDmxNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplFastDmx, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplPixelNode:
                    AddDevTypeToLst(SymplNodeTypes.SymplPixel, ref devTypes);
                    break;
                #endregion
                case ControllerTypeFilter.LocalSerialPort:
                    AddDevTypeToLst(LocalSerialPortType.LocalSerialPort, ref devTypes);
                    break;
                case ControllerTypeFilter.SymplTraceController:
                    AddDevTypeToLst(SymplTraceDeviceTypes.SymplTraceController, ref devTypes);
                    break;
                // Covers the six Butler models individually selectable above, but not Eth2Dali.
                case ControllerTypeFilter.AllButlers:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerClassic, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerS2, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerXt, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerXt2, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerPro, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerProepix, ref devTypes);
                    break;
                // Adds all sixteen Sympl node types, including both Pure variants, but none of the
                // dot distributor types.
                case ControllerTypeFilter.AllSympls:
                    AddDevTypeToLst(SymplNodeTypes.SymplDmx, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplEpix, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplInput, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplRelay, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplEBus, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplSerial, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplDali, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplProDmx, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplProEpix, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplEssential, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplEssential2, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplBridge, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplFastDmx, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplPixel, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplPure, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplPureSalesSample, ref devTypes);
                    break;
                case ControllerTypeFilter.AllDotDistributors:
                    AddDevTypeToLst(SymplNodeTypes.DotXlq, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.AlDot_SP, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.AlDot_MP, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.AlDotXS_SP, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.AlDotXS_MP, ref devTypes);
                    break;
                // Combines the six Butler types with ten Sympl node types; it leaves out the
                // Input, Relay, EBus, Serial, Dali and Pure sales sample nodes that AllSympls
                // includes.
                case ControllerTypeFilter.AllBrisaBexlers:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerClassic, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerS2, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerXt, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerXt2, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerPro, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerProepix, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplDmx, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplEpix, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplProDmx, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplProEpix, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplEssential, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplEssential2, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplPure, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplBridge, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplFastDmx, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplPixel, ref devTypes);
                    break;
                // Spans both families: the legacy Eth2Dali controller and the Sympl DALI node.
                case ControllerTypeFilter.AllDaliControllers:
                    AddDevTypeToLst(LegacyENetControllerTypes.Eth2Dali, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplDali, ref devTypes);
                    break;

                // Groups the two Butler Xt models with the Sympl EBus node.
                case ControllerTypeFilter.AllEbusControllers:
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerXt, ref devTypes);
                    AddDevTypeToLst(LegacyENetControllerTypes.ButlerXt2, ref devTypes);
                    AddDevTypeToLst(SymplNodeTypes.SymplEBus, ref devTypes);
                    break;
                // Any enum member without a case lands here, as does an undefined numeric value;
                // for such a value Enum.GetName returns null and the message begins with just the
                // fixed text. The exception leaves GetDevicesByType before any interface is
                // enumerated.
                default:
                    throw new InvalidEnumArgumentException(Enum.GetName(typeof(ControllerTypeFilter), filter) + " must not be handled to create a ControllerTypeFilter.");
            }
        }

        /// <summary>
        /// De-duplicates through List.Contains, so equality follows whatever Equals the device type
        /// objects define; the first occurrence keeps its position in the list.
        /// </summary>
        private static void AddDevTypeToLst(ISystemDeviceType devType, ref List<ISystemDeviceType> devTypes)
        {
            if (!devTypes.Contains(devType))
                devTypes.Add(devType);
        }
    }
}
