/*
 * Writes a Sympl node's network and DMX output settings to the node as an INI-style file over the
 * live ENet interface, and reports when that save ends. The constructor subscribes to the
 * interface's transfer-state events and to attribute changes on the system device's model, then
 * starts a first save at once. A save uploads only when some output setting differs from its
 * initial value or the upload is forced; attribute changes on this device force it. The latest
 * upload's token links transfer-state events back to it, and SaveFinished carries true on
 * completion and false on failure. H detaches both handlers.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using A;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management;

internal sealed class SymplNodeSettingsUploader : ISymplConfigurationAdapter
{
    private readonly Torverex.Devices.Interfaces.Protocols.ENet.Management.LiveENet2InterfaceSympl liveInterface;

    private readonly Torverex.Devices.Configuration.SystemDevice systemDevice;

    private readonly Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl deviceConfiguration;

    /// <summary>
    /// Replaced on every upload, so only events for the most recent upload raise SaveFinished;
    /// events for earlier uploads are ignored.
    /// </summary>
    private object uploadToken;

    private bool disposed;

    public event EventHandler<ValueEventArgs<bool>> SaveFinished;

    public SymplNodeSettingsUploader(LiveENet2InterfaceSympl livedInterface, Torverex.Devices.Configuration.SystemDevice systemDevice, ENet2DeviceConfigurationSympl deviceConfiguration)
    {
        if (livedInterface == null)
        {
            throw new ArgumentNullException("livedInterface");
        }
        if (systemDevice == null)
        {
            throw new ArgumentNullException("systemDevice");
        }
        if (deviceConfiguration == null)
        {
            throw new ArgumentNullException("deviceConfiguration");
        }
        // Unsupported node types are rejected before any event is subscribed, so a failed
        // constructor leaves no handlers attached.
        if (!SymplProNodeTypes.IsSupportedType(systemDevice.Type))
        {
            throw new ArgumentException("Unsupported node type.", "systemDevice");
        }
        this.liveInterface = livedInterface;
        this.systemDevice = systemDevice;
        this.deviceConfiguration = deviceConfiguration;
        livedInterface.FileTransferStateChanged += OnFileTransferStateChanged;
        systemDevice.Model.AttributeChanged += OnAttributeChanged;
        StartSaveConfiguration(forceFileUpload: false);
    }

    public void H()
    {
        Release(unsubscribe: true);
    }

    protected void Release(bool unsubscribe)
    {
        // Once released, further calls do nothing. With unsubscribe false the object is only
        // marked released and its handlers stay attached.
        if (disposed)
        {
            return;
        }
        if (unsubscribe)
        {
            liveInterface.FileTransferStateChanged -= OnFileTransferStateChanged;
            systemDevice.Model.AttributeChanged -= OnAttributeChanged;
        }
        disposed = true;
    }

    public void StartSaveConfiguration(bool forceFileUpload)
    {
        string text = deviceConfiguration.GetPropertyValue(deviceConfiguration.NameProperty);
        // A name longer than the property's MaxLength is cut: with MaxLength 16, a 20-character
        // name keeps its first 16 characters. A missing limit or a null name leaves the value
        // unchanged.
        if (text != null && deviceConfiguration.NameProperty.MaxLength.HasValue && text.Length > deviceConfiguration.NameProperty.MaxLength)
        {
            text = text.Substring(0, deviceConfiguration.NameProperty.MaxLength.Value);
        }
        IPAddress propertyValue = deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
        IPAddress propertyValue2 = deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
        string text2 = (deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "true" : "false");
        bool matchesDefaults;
        // Lines are joined with CRLF. A null IP address or mask interpolates as an empty value
        // after the equals sign.
        string text3 = $"# ** Konfigurationsdatei fuer die Symphonie - Lichtsteuerung\r\n[General]\r\nName=\"{text}\"" + $"\r\nIpAddress={propertyValue}" + $"\r\nSubnetMask={propertyValue2}";
        // The DHCP line is written only when the configuration allows writing that property;
        // otherwise the key is absent from the file.
        if (deviceConfiguration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
        {
            text3 = text3 + "\r\nSetToDhcp=" + text2;
        }
        text3 = text3 + "\r\n" + BuildOutputSettings(out matchesDefaults);
        // Network settings alone never cause an upload: when every output setting is at its
        // default, the file is sent only if forced.
        if (!matchesDefaults || forceFileUpload)
        {
            bool isBridge = systemDevice.Type == SymplNodeTypes.SymplBridge;
            object token = new object();
            // Bridges store the file as ipcSettings.ini and other node types as cfgSettings.ini,
            // in the same device folder. The upload runs at the application runlevel without
            // retrying on error.
            liveInterface.EnqueueFileUpload(token, "Netzwerkkonfiguration", "\\FFSNAND\\connect_app\\" + (isBridge ? "ipcSettings.ini" : "cfgSettings.ini"), ENetRunlevel.Application, retryOnError: false, EncodingHelper.ToConfigurationFile.GetBytes(text3), true);
            uploadToken = token;
        }
        else
        {
            // Raised directly on the calling thread, with no transfer involved.
            OnSaveFinished(new ValueEventArgs<bool>(value: true));
        }
    }

    internal static string ToConfigValue(SymplProDmxStartupBehaviour behaviour)
    {
        // Any unlisted value throws ArgumentOutOfRangeException, which propagates out through
        // BuildOutputSettings and StartSaveConfiguration.
        return behaviour switch
        {
            SymplProDmxStartupBehaviour.SendMark => "1", 
            SymplProDmxStartupBehaviour.ShowContent1 => "2", 
            SymplProDmxStartupBehaviour.ShowContent2 => "3", 
            _ => throw new ArgumentOutOfRangeException("behaviour", behaviour, null), 
        };
    }

    internal static string ToConfigValue(SymplProDmxOfflineBehaviour behaviour)
    {
        // HoldLastFrame maps to 0. The other values keep the same numbers as the startup mapping:
        // SendMark 1, ShowContent1 2, ShowContent2 3.
        return behaviour switch
        {
            SymplProDmxOfflineBehaviour.SendMark => "1", 
            SymplProDmxOfflineBehaviour.HoldLastFrame => "0", 
            SymplProDmxOfflineBehaviour.ShowContent1 => "2", 
            SymplProDmxOfflineBehaviour.ShowContent2 => "3", 
            _ => throw new ArgumentOutOfRangeException("behaviour", behaviour, null), 
        };
    }

    private void OnFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
    {
        // The object tokens are compared by reference, so only the exact instance stored in
        // uploadToken matches.
        if (e.Token != uploadToken)
        {
            return;
        }
        // States other than Completed and Failed are ignored and raise nothing.
        switch (e.CurrentState)
        {
        case ENetFileTransferState.Completed:
            OnSaveFinished(new ValueEventArgs<bool>(value: true));
            break;
        case ENetFileTransferState.Failed:
            OnSaveFinished(new ValueEventArgs<bool>(value: false));
            break;
        }
    }

    private void OnAttributeChanged(object sender, AttributeEventArgs e)
    {
        var attribute = e.Attribute;
        // Ignores changes owned by other devices or by objects that are not a SystemDevice. It
        // also ignores the two offline image hash attributes, so updating those hashes never
        // re-uploads the settings.
        if (!(attribute.Owner is Torverex.Devices.Configuration.SystemDevice) || systemDevice != attribute.Owner || attribute.Descriptor == SymplProNodeTypes.AttributeOfflineImageHash1 || attribute.Descriptor == SymplProNodeTypes.AttributeOfflineImageHash2)
        {
            return;
        }
        // Forcing makes any other attribute change upload the file, even when every value equals
        // its default.
        StartSaveConfiguration(forceFileUpload: true);
    }

    private string BuildOutputSettings(out bool matchesDefaults)
    {
        string text = string.Empty;
        // matchesDefaults starts true and is ANDed with each comparison, so one differing
        // attribute keeps it false for the rest of the method.
        matchesDefaults = true;
        bool isEssential = systemDevice.Type == SymplNodeTypes.SymplEssential;
        bool isBridge = systemDevice.Type == SymplNodeTypes.SymplBridge;
        int breakLength = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeBreakLength);
        matchesDefaults = matchesDefaults && breakLength == SymplProNodeTypes.AttributeBreakLength.InitialValue;
        int mabLength = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeMabLength);
        matchesDefaults = matchesDefaults && mabLength == SymplProNodeTypes.AttributeMabLength.InitialValue;
        int minFrameDistance = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeMinFrameDistance);
        matchesDefaults = matchesDefaults && minFrameDistance == SymplProNodeTypes.AttributeMinFrameDistance.InitialValue;
        // Essential nodes write five settings, bridges three, and all other types nine including
        // the RDM timings. Only the attributes that are written are compared against their
        // defaults.
        if (isEssential)
        {
            SymplProDmxStartupBehaviour startupBehaviour = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeStartupBehavior);
            matchesDefaults = matchesDefaults && startupBehaviour == SymplProNodeTypes.AttributeStartupBehavior.InitialValue;
            SymplProDmxOfflineBehaviour offlineBehaviour = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeOfflineBehavior);
            matchesDefaults = matchesDefaults && offlineBehaviour == SymplProNodeTypes.AttributeOfflineBehavior.InitialValue;
            // The break and MAB keys are written with spaces around the equals sign and the later
            // keys without; the text goes into the file exactly as built.
            text = text + "break_length_100ns = " + string.Format(CultureInfo.InvariantCulture, "{0}", breakLength) + string.Format(CultureInfo.InvariantCulture, "\r\nmab_length_100ns = {0}", mabLength) + "\r\nStartup=" + ToConfigValue(startupBehaviour) + "\r\nOffline=" + ToConfigValue(offlineBehaviour) + "\r\n" + string.Format(CultureInfo.InvariantCulture, "Packetdelay={0}", minFrameDistance);
        }
        else if (isBridge)
        {
            // Bridges carry no startup or offline behaviour, so ToConfigValue is not called here
            // and cannot throw.
            text = text + "break_length_100ns = " + string.Format(CultureInfo.InvariantCulture, "{0}", breakLength) + string.Format(CultureInfo.InvariantCulture, "\r\nmab_length_100ns = {0}", mabLength) + string.Format(CultureInfo.InvariantCulture, "\r\nPacketdelay={0}", minFrameDistance);
        }
        else
        {
            SymplProDmxStartupBehaviour startupBehaviour = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeStartupBehavior);
            matchesDefaults = matchesDefaults && startupBehaviour == SymplProNodeTypes.AttributeStartupBehavior.InitialValue;
            SymplProDmxOfflineBehaviour offlineBehaviour = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeOfflineBehavior);
            matchesDefaults = matchesDefaults && offlineBehaviour == SymplProNodeTypes.AttributeOfflineBehavior.InitialValue;
            int rdmBreakLength = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeRdmBreakLength);
            matchesDefaults = matchesDefaults && rdmBreakLength == SymplProNodeTypes.AttributeRdmBreakLength.InitialValue;
            int rdmMabLength = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeRdmMabLength);
            matchesDefaults = matchesDefaults && rdmMabLength == SymplProNodeTypes.AttributeRdmMabLength.InitialValue;
            int rdmPacketSpacing = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeRdmPacketSpacing);
            matchesDefaults = matchesDefaults && rdmPacketSpacing == SymplProNodeTypes.AttributeRdmPacketSpacing.InitialValue;
            int rdmDiscTimeout = systemDevice.GetAttributeValue(SymplProNodeTypes.AttributeRdmDiscTimeout);
            matchesDefaults = matchesDefaults && rdmDiscTimeout == SymplProNodeTypes.AttributeRdmDiscTimeout.InitialValue;
            // Each value is converted in place: a rdmPacketSpacing of 48 writes
            // rdmpacketspacing_100ns=3, because integer division by 16 drops any remainder.
            text = text + "break_length_100ns = " + string.Format(CultureInfo.InvariantCulture, "{0}", breakLength) + string.Format(CultureInfo.InvariantCulture, "\r\nmab_length_100ns = {0}", mabLength) + string.Format(CultureInfo.InvariantCulture, "\r\nrdmbreaklength_100ns={0}", rdmBreakLength) + string.Format(CultureInfo.InvariantCulture, "\r\nrdmmablength_100ns={0}", rdmMabLength) + "\r\nStartup=" + ToConfigValue(startupBehaviour) + "\r\nOffline=" + ToConfigValue(offlineBehaviour) + "\r\n" + string.Format(CultureInfo.InvariantCulture, "Packetdelay={0}", minFrameDistance) + string.Format(CultureInfo.InvariantCulture, "\r\nrdmpacketspacing_100ns={0}", rdmPacketSpacing / 16) + string.Format(CultureInfo.InvariantCulture, "\r\nrdmdisctimeout_seconds={0}", rdmDiscTimeout);
        }
        // The returned text has no trailing line break; StartSaveConfiguration adds a CRLF before
        // appending it.
        return text;
    }

    private void OnSaveFinished(ValueEventArgs<bool> e)
    {
        // Handlers run synchronously on whichever thread raised the transfer event or called
        // StartSaveConfiguration.
        SaveFinished?.Invoke(this, e);
    }
}
