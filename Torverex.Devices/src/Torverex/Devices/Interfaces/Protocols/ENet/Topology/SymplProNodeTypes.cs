/*
 * Declares the shared setting descriptors for a family of ENet DMX nodes and builds device type
 * descriptions from them. IsSupportedType and IsPure test a given type against fixed sets of
 * SymplNodeTypes entries. CreateSymplProBrisaBexlerType uses capability flags to choose which of
 * the shared descriptor instances go into a device-level list and a port-level list. It then
 * creates a SystemDeviceType with the device list, adds one Symphony bus interface, and adds
 * portCount DMX master port interfaces that are all given the same port list.
 */
#region

using System.Collections.Generic;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Description;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

#endregion

namespace Torverex.Devices.Interfaces.Protocols.ENet.Topology;

public static class SymplProNodeTypes
{
    /// <summary>
    /// The name a configuration upload shows in the file transfer list (as the sibling adapters name theirs).
    /// </summary>
    public const string ENetConfigurationFileName = "Device Configuration";

    /// <summary>
    /// The configuration file on the controller that a configuration upload writes.
    /// </summary>
    public const string ENetConfigurationFilename = "S:\\config.ini";

    /// <summary>
    /// The last constructor argument is the default value, 100 here. Every device type built with
    /// supportsDmxBreak set reuses this same descriptor instance.
    /// </summary>
    public static readonly IntegerAttributeDescriptor AttributeBreakLength = new(Strings.DmxBreakLength,
        AttributeDescriptions.DmxBreakLength, 100);

    public static readonly IntegerAttributeDescriptor AttributeMabLength = new(Strings.DmxMabLength,
        AttributeDescriptions.DmxMabLength, 17);

    public static readonly IntegerAttributeDescriptor AttributeRdmBreakLength = new(Strings.RdmBreakLength,
        AttributeDescriptions.RdmBreakLength, 180);

    public static readonly IntegerAttributeDescriptor AttributeRdmMabLength = new(Strings.DmxMabLength,
        AttributeDescriptions.DmxMabLength, 17);

    public static readonly EnumAttributeDescriptor<SymplProDmxStartupBehaviour> AttributeStartupBehavior = new(
        Strings.StartupBehavior, AttributeDescriptions.StartUpBehaviorPro, SymplProDmxStartupBehaviour.SendMark);

    public static readonly EnumAttributeDescriptor<SymplProDmxOfflineBehaviour> AttributeOfflineBehavior = new(
        Strings.OfflineBehavior, AttributeDescriptions.OfflineBehaviorPro,
        SymplProDmxOfflineBehaviour.HoldLastFrame);

    /// <summary>
    /// Both hash descriptors default to 0. They are added only for offline-capable devices,
    /// alongside the per-port offline image attributes.
    /// </summary>
    public static readonly IntegerAttributeDescriptor AttributeOfflineImageHash1 = new(Strings.OfflineImageHash,
        AttributeDescriptions.Empty, 0);

    public static readonly IntegerAttributeDescriptor AttributeOfflineImageHash2 = new(Strings.OfflineImageHash,
        AttributeDescriptions.Empty, 0);

    public static readonly IntegerAttributeDescriptor AttributeRdmPacketSpacing = new(Strings.RdmDelayTime,
        AttributeDescriptions.RdmSwitchDelay, 176);

    public static readonly IntegerAttributeDescriptor AttributeRdmDiscTimeout = new(Strings.StatusReDiscoveryTime,
        AttributeDescriptions.RdmDiscTimeout, 2800);

    public static readonly IntegerAttributeDescriptor AttributeMinFrameDistance = new(Strings.DmxFrameDelayTime,
        AttributeDescriptions.MinFrameDist, 0);

    public static readonly EnumAttributeDescriptor<SymplDmxBaudrate> AttributeDmxBaudrate = new(
        Strings.BaudRate, AttributeDescriptions.DmxBaudrate, SymplDmxBaudrate.Rate250k, true);

    /// <summary>
    /// Returns true only for these nine types, compared with ==; any other type gives false.
    /// </summary>
    public static bool IsSupportedType(ISystemDeviceType type)
    {
        return type == SymplNodeTypes.SymplProEpix ||
               type == SymplNodeTypes.SymplProDmx ||
               type == SymplNodeTypes.SymplEssential ||
               type == SymplNodeTypes.SymplEssential2 ||
               type == SymplNodeTypes.SymplPureSalesSample ||
               type == SymplNodeTypes.SymplBridge ||
               type == SymplNodeTypes.SymplFastDmx ||
               type == SymplNodeTypes.SymplPure ||
               type == SymplNodeTypes.PixelDistributorPro8;
    }

    /// <summary>
    /// Both Pure types also appear in IsSupportedType, so every type that passes this check is also
    /// supported.
    /// </summary>
    public static bool IsPure(ISystemDeviceType type)
    {
        return type == SymplNodeTypes.SymplPure ||
               type == SymplNodeTypes.SymplPureSalesSample;
    }

    /// <summary>
    /// Defaults leave break, minimum frame distance and RDM timing settings on, OEM code 0, and
    /// automatic port naming. supportsRdmSettings matters only when supportsRdm is true.
    /// </summary>
    public static ISystemDeviceType CreateSymplProBrisaBexlerType(
        string name, string identifier, string manufacturer, uint portCount,
        bool supportsEpix, bool supportsRdm, bool supportsOffline, bool supportsCustomBaudrate,
        bool supportsDmxBreak = true, int oemCode = 0, string customPortNamePrefix = null,
        bool supportsMinFrameDistance = true, bool supportsRdmSettings = true)
    {
        var deviceSettings = new List<AttributeDescriptorBase>();

        // Offline settings are split over two blocks so the list order is: startup and offline
        // behaviour, frame distance, DMX break and MAB, RDM timings, offline hashes, baud rate.
        if (supportsOffline)
        {
            deviceSettings.Add(AttributeStartupBehavior);
            deviceSettings.Add(AttributeOfflineBehavior);
        }

        if (supportsMinFrameDistance) deviceSettings.Add(AttributeMinFrameDistance);
        if (supportsDmxBreak)
        {
            deviceSettings.Add(AttributeBreakLength);
            deviceSettings.Add(AttributeMabLength);
        }

        // Both flags must be set for the four RDM timing settings. With supportsRdm alone, ports
        // still get the RDM enable attribute but the device gets no RDM timing settings.
        if (supportsRdm && supportsRdmSettings)
        {
            deviceSettings.Add(AttributeRdmBreakLength);
            deviceSettings.Add(AttributeRdmMabLength);
            deviceSettings.Add(AttributeRdmPacketSpacing);
            deviceSettings.Add(AttributeRdmDiscTimeout);
        }

        if (supportsOffline)
        {
            deviceSettings.Add(AttributeOfflineImageHash1);
            deviceSettings.Add(AttributeOfflineImageHash2);
        }

        if (supportsCustomBaudrate) deviceSettings.Add(AttributeDmxBaudrate);

        var systemType = new SystemDeviceType(manufacturer, null, name, null, identifier, false, deviceSettings,
            AttributedElementType.SymplNameAttributeDescriptor, oemCode);

        // This interface is created before the port loop, so it is added ahead of every DMX port.
        systemType.CreateBusInterface(SymplBusInterface.Type, "Symphony Bus Interface", null, null, null);

        // This single list instance is passed to every port created below, so all ports share one
        // set of port settings.
        var portSettings = new List<AttributeDescriptorBase>();
        if (supportsEpix) portSettings.Add(DmxMasterBusInterface.AttributeEpix);
        if (supportsRdm) portSettings.Add(DmxMasterBusInterface.AttributeIsRdmEnabled);
        if (supportsOffline)
        {
            portSettings.Add(DmxMasterBusInterface.AttributeHasOfflineImage1);
            portSettings.Add(DmxMasterBusInterface.AttributeOfflineImageHash1);
            portSettings.Add(DmxMasterBusInterface.AttributeOfflineImageData1);
            portSettings.Add(DmxMasterBusInterface.AttributeHasOfflineImage2);
            portSettings.Add(DmxMasterBusInterface.AttributeOfflineImageHash2);
            portSettings.Add(DmxMasterBusInterface.AttributeOfflineImageData2);
        }

        // A non-null prefix always wins. Otherwise, with supportsEpix true and portCount 2, the
        // loop yields "Data Port 1 Bus Interface" with location "Data Port 1", then "Data Port 2
        // Bus Interface" with location "Data Port 2".
        var portName = customPortNamePrefix ?? (supportsEpix ? "Data Port" : "Port");
        // portCount is unsigned, so 0 creates no ports and the type keeps only the Symphony bus
        // interface. Port numbers shown to users start at 1, while i starts at 0.
        for (var i = 0u; i < portCount; i++)
        {
            var portLocationDescription = $"{portName} {i + 1}";
            systemType.CreateBusInterface(DmxMasterBusInterface.Type,
                $"{portName} {i + 1} Bus Interface", null, portSettings,
                portLocationDescription);
        }

        return systemType;
    }
}
