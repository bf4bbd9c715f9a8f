#pragma warning disable 1591

using System.Collections.Generic;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model;
using Torverex.Base;

#region Important system definitions

namespace Torverex.Devices.Interfaces.Dmx.Topology
{
    /// <summary>
    /// Holds type and attribute definitions for all DMX interfaces on 'master' channels
    /// </summary>
    public static class DmxMasterBusInterface
    {
        /// <summary>
        /// Descriptor of attribute 'epix' - EPIX settings on the port
        /// </summary>
        public static readonly EnumAttributeDescriptor<DmxOutputMode> AttributeEpix = new EnumAttributeDescriptor<DmxOutputMode>("epix", AttributeDescriptions.DmxIsEpix, DmxOutputMode.Epix);

        /// <summary>
        /// Descriptor of attribute 'rdmenabled' - RDM settings on the port
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeIsRdmEnabled = new BoolAttributeDescriptor("rdmenabled", AttributeDescriptions.DmxIsRdmEnabled, false);

        /// <summary>
        /// Descriptor of attribute 'direction' - DMX direction
        /// </summary>
        public static readonly EnumAttributeDescriptor<DmxDirection> AttributeDirection = new EnumAttributeDescriptor<DmxDirection>("direction", AttributeDescriptions.Direction, DmxDirection.Output);

        /// <summary>
        /// Descriptor of the DMX attribute 'receivelength' - Length of DMX universe to receive on the port
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeReceiveLength = new IntegerAttributeDescriptor("receivelength", AttributeDescriptions.DmxReceiveLength, 512, 1, 512);

        /// <summary>
        /// Descriptor of the DMX attribute 'breaklength' - Length of DMX break
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeBreakLength = new IntegerAttributeDescriptor("breaklength", AttributeDescriptions.DmxBreakLength, 100);
        /// <summary>
        /// Descriptor of the DMX attribute 'mablength' - Length of DMX mark after break
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeMabLength = new IntegerAttributeDescriptor("mablength", AttributeDescriptions.DmxMabLength, 17);
        /// <summary>
        /// Descriptor of the DMX attribute 'rdmbreaklength' - Length of RDM break
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeRdmBreakLength = new IntegerAttributeDescriptor("rdmbreaklength", AttributeDescriptions.RdmBreakLength, 180);
        /// <summary>
        /// Descriptor of the DMX attribute 'rdmmaxmablength' - Length of RDM mark after break
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeRdmMabLength = new IntegerAttributeDescriptor("rdmmaxmablength", AttributeDescriptions.DmxMabLength, 17);
        /// <summary>
        /// Descriptor of the DMX attribute 'rdmswitchdelay' - RDM switch delay
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeRdmSwitchDelay = new IntegerAttributeDescriptor("rdmswitchdelay", AttributeDescriptions.RdmSwitchDelay, 176);

        /// <summary>
        /// Descriptor of the DMX attribute 'epixbreaklength' - Length of EPIX break
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeEpixBreakLength = new IntegerAttributeDescriptor("epixbreaklength", AttributeDescriptions.EpixBreakLength, 60);
        /// <summary>
        /// Descriptor of the DMX attribute 'epixmablength' - Length of EPIX mark after break
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeEpixMabLength = new IntegerAttributeDescriptor("epixmablength", AttributeDescriptions.EpixMabLength, 15);

        /// <summary>
        /// Descriptor of the DMX attribute 'startup' - Behavior of DMX port during start-up
        /// </summary>
        public static readonly EnumAttributeDescriptor<SymplDmxStartupBehaviour> AttributeStartupBehavior = new EnumAttributeDescriptor<SymplDmxStartupBehaviour>("startup", AttributeDescriptions.StartUpBehavior, SymplDmxStartupBehaviour.HighImpedance);

        /// <summary>
        /// Descriptor of the DMX attribute 'offline' - Behavior of DMX port offline
        /// </summary>
        public static readonly EnumAttributeDescriptor<SymplDmxOfflineBehaviour> AttributeOfflineBehavior = new EnumAttributeDescriptor<SymplDmxOfflineBehaviour>("offline", AttributeDescriptions.OfflineBehavior, SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// Flag signalling that device has an offline image (desk 2.0)
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeHasOfflineImage1 = new BoolAttributeDescriptor("neworflh255", AttributeDescriptions.Empty, false);

        /// <summary>
        /// Hash code of the offline image 
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeOfflineImageHash1 = new IntegerAttributeDescriptor("flhhashcode8", AttributeDescriptions.Empty, 0);

        /// <summary>
        /// Offline image content
        /// </summary>
        public static readonly StringAttributeDescriptor AttributeOfflineImageData1 = new StringAttributeDescriptor("flhcontents", AttributeDescriptions.Empty, string.Empty);

        /// <summary>
        /// Flag signalling that device has an offline image (desk 2.0)
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeHasOfflineImage2 = new BoolAttributeDescriptor("flhpresent", AttributeDescriptions.Empty, false);

        /// <summary>
        /// Hash code of the offline image 
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeOfflineImageHash2 = new IntegerAttributeDescriptor("flhhashcode", AttributeDescriptions.Empty, 0);

        /// <summary>
        /// Offline image content
        /// </summary>
        public static readonly StringAttributeDescriptor AttributeOfflineImageData2 = new StringAttributeDescriptor("flhdata", AttributeDescriptions.Empty, string.Empty);

        /// <summary>
        /// DMX master port bus interface definition
        /// </summary>
        public static readonly IBusInterfaceType Type = IoC.Get<IBusInterfaceTypeFactory>().Create("dmxmaster", null);
    }
    
    /// <summary>
    /// Holds type and attribute definitions for all DMX interfaces on 'slave' channels
    /// </summary>
    public static class DmxSlaveBusInterface
    {
        /// <summary>
        /// Descriptor of attribute 'identifier' - RDM identifier of fixture/interface
        /// </summary>
        public static readonly RdmFixtureIdentifierAttributeDescriptor AttributeRdmFixtureIdentifier =
            new RdmFixtureIdentifierAttributeDescriptor("rdmid", string.Empty, RdmIdentifier.Empty);
        
        /// <summary>
        /// Descriptor of attribute 'startaddress' - Start DMX address in the universe
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeStartAddress = new IntegerAttributeDescriptor("startaddress", string.Empty, 1, 1, 4096);

        /// <summary>
        /// Footprint of this device type
        /// </summary>
        public static readonly string Footprint = "";

        /// <summary>
        /// DMX Slave port bus interface definition
        /// </summary>
        public static readonly IBusInterfaceType Type = IoC.Get<IBusInterfaceTypeFactory>().Create("dmxslave", new AttributeDescriptorBase[]
        {
            AttributeRdmFixtureIdentifier,  
            AttributeStartAddress
        });
    }
    
}
#endregion

namespace Torverex.Devices.Interfaces.Dmx.Topology
{
    /// <summary>
    /// Extension helpers that pick DMX ports out of a device by comparing their type object with
    /// the shared master and slave bus interface types. The comparison is by reference, so a port
    /// counts only when its descriptor holds the very instance created in DmxMasterBusInterface or
    /// DmxSlaveBusInterface; a separately created type with the same name does not match.
    /// </summary>
    public static class SystemModelDmxExtensionMethods
    {
        /// <summary>
        /// Find the list of encore dmx outputs
        /// </summary>
        /// <param name="deviceSpec">System model device</param>
        /// <returns>List of dmx outputs or empty</returns>
        public static List<IBusInterface> FindDmxOutputs(this ISystemDevice deviceSpec)
        {
            // A fresh list is returned on every call, so callers may change it without touching
            // the device; a device with no master ports yields an empty list, never null.
            var result = new List<IBusInterface>();
            // The loop keeps the order of the device's bus interfaces, so the first output in the
            // result is the first master port declared on the device.
            for (int i = 0; i < deviceSpec.BusInterfaces.Count; i++)
            {
                var busInterface = deviceSpec.BusInterfaces[i];
                // Only master ports are collected; slave ports and any other interface types are
                // skipped.
                if (ReferenceEquals(busInterface.Descriptor.Type, DmxMasterBusInterface.Type))
                    result.Add(busInterface);
            }
            return result;
        }

        /// <summary>
        /// Find the list of encore dmx inputs
        /// </summary>
        /// <param name="deviceSpec">System model device</param>
        /// <returns>List of dmx inputs or empty</returns>
        public static List<IBusInterface> FindDmxInputs(this ISystemDevice deviceSpec)
        {
            // A fresh list is returned on every call; a device with no slave ports yields an empty
            // list, never null.
            var result = new List<IBusInterface>();
            for (int i = 0; i < deviceSpec.BusInterfaces.Count; i++)
            {
                var busInterface = deviceSpec.BusInterfaces[i];
                // Slave ports are what this method returns as inputs, so the match is against
                // DmxSlaveBusInterface.Type.
                if (ReferenceEquals(busInterface.Descriptor.Type, DmxSlaveBusInterface.Type))
                    result.Add(busInterface);
            }
            return result;
        }

        /// <summary>
        /// Determine the index number of the given port in the device definition. Only DMX outputs are incremented.
        /// </summary>
        /// <param name="port">DMX standalone or faderpack port</param>
        /// <returns>index number</returns>
        public static int GetDmxOutputIndex(this IBusInterface port)
        {
            // Counts only master ports that come before the given port. Example: with interfaces
            // [master A, slave, master B], B gets index 1 because the slave port is not counted.
            int outIndex = 0;
            for (int interfaceIndex = 0; interfaceIndex < port.Device.BusInterfaces.Count; interfaceIndex++)
            {
                var busInterface = port.Device.BusInterfaces[interfaceIndex];
                // Non-master interfaces are passed over without raising the count, so inserting a
                // slave or other port between outputs leaves the output numbering unchanged.
                if (ReferenceEquals(busInterface.Descriptor.Type, DmxMasterBusInterface.Type))
                {
                    // The port is looked up by reference identity, not by value, so it has to be
                    // the same object held in its own device's interface list.
                    if (ReferenceEquals(busInterface, port))
                    {
                        return outIndex;
                    }
                    outIndex++;
                }
            }
            // Returned when the port is not a master port or is not found on its device; callers
            // have to check for -1 before using the result as an index.
            return -1;
        }
    }
}

#pragma warning restore 1591
