/*
 * Writes the device settings of a SYMPL input node to the device as an INI-style file. It builds
 * text from the name, IP, mask, optional DHCP flag and one section for each analog input bus
 * interface. The file goes to the live device as a file upload, and the result comes back as
 * SaveFinished once that upload's transfer completes or fails. When every analog input holds its
 * initial values and the upload is not forced, no file is sent and SaveFinished(true) is raised at
 * once. A change to any attribute of a tracked input interface starts a forced save.
 */
#region

using System;
using System.Collections.Generic;

using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

#endregion

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management;

internal class SymplConfigurationAdapterAnalogIo : ISymplConfigurationAdapter
{
    private readonly ISystemDevice _systemDevice;
    private readonly ENet2DeviceConfigurationSympl _configuration;
    /// <summary>
    /// Analog input bus interfaces of the node in their original order. The position of each,
    /// counting from 1, becomes its config port number.
    /// </summary>
    private readonly List<IBusInterface> _inputInterfaces;
    private readonly LiveENet2InterfaceSympl _liveDevice;

    /// <summary>
    /// Token of the most recent upload; transfer events carrying any other token are ignored.
    /// </summary>
    private object? _currentToken;
    private bool _isDisposed;

    public SymplConfigurationAdapterAnalogIo(
        LiveENet2InterfaceSympl liveDevice,
        ISystemDevice systemDevice,
        ENet2DeviceConfigurationSympl configuration)
    {
        if (liveDevice == null)
        {
            throw new ArgumentNullException(nameof(liveDevice));
        }

        if (systemDevice == null)
        {
            throw new ArgumentNullException(nameof(systemDevice));
        }

        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        if (systemDevice.Type != SymplNodeTypes.SymplInput)
        {
            throw new ArgumentException(
                "SymplConfigurationAdapterAnalogIo can only be applied to SYMPL input Nodes",
                nameof(systemDevice));
        }

        _inputInterfaces = new List<IBusInterface>();
        for (var i = 0; i < systemDevice.BusInterfaces.Count; i++)
        {
            if (systemDevice.BusInterfaces[i].Descriptor.Type ==
                AnalogIo.Topology.AnalogInputBusInterface.Type)
            {
                _inputInterfaces.Add(systemDevice.BusInterfaces[i]);
            }
        }

        _liveDevice = liveDevice;
        _systemDevice = systemDevice;
        _configuration = configuration;
        liveDevice.FileTransferStateChanged += HandleManagedDeviceFileTransferStateChanged;

        systemDevice.Model.AttributeChanged += HandleSystemDeviceAttributeChanged;

        // The first save is not forced, so a file is uploaded only if some input differs from its
        // defaults.
        StartSaveConfiguration(false);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    public event EventHandler<ValueEventArgs<bool>>? SaveFinished;

    /// <summary>
    /// Builds the full file content and starts an upload when it is needed. Calling this again
    /// before the previous upload ends replaces _currentToken, so only the newest upload can raise
    /// SaveFinished.
    /// </summary>
    public void StartSaveConfiguration(bool forceFileUpload)
    {
        var device = _configuration.GetPropertyValue(_configuration.NameProperty);
        if (device != null)
        {
            if (_configuration.NameProperty.MaxLength != null)
            {
                var maxLength = _configuration.NameProperty.MaxLength.Value;
                if (device.Length > maxLength)
                {
                    // The name is cut to the property's MaxLength. Example: with MaxLength 16, a
                    // 20-character name keeps its first 16 characters. A null name is written as
                    // Name="".
                    device = device.Substring(0, maxLength);
                }
            }
        }

        var ip = _configuration.GetPropertyValue(
            ENet2DeviceConfigurationSympl.IpAddressProperty);
        var subnetMask = _configuration.GetPropertyValue(
            ENet2DeviceConfigurationSympl.
                SubnetMaskProperty);
        var dhcpEnabled = _configuration.GetPropertyValue(
                              ENet2DeviceConfigurationSympl.
                                  EnableDhcpProperty)
            ? "on"
            : "off";

        var configContent =
            "[Config.Device]\r\n" + $"  Name=\"{device}\"\r\n"
                                  + $"  Ip=\"{ip}\"\r\n"
                                  + $"  Mask=\"{subnetMask}\"\r\n";

        // The DHCP line is written only when the property is writable, so devices without it get
        // no DHCP entry.
        if (_configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
        {
            configContent += "  DHCP=\"" + dhcpEnabled + "\"\r\n";
        }

        configContent += GetAnalogInputConfiguration(out var allDefaults);
        if (!allDefaults || forceFileUpload)
        {
            // A fresh object per upload lets the transfer handler tell this upload apart by
            // reference.
            var token = new object();
            _liveDevice.EnqueueFileUpload(
                token,
                "Device Configuration",
                "S:\\config.ini",
                ENetRunlevel.Application,
                false,
                SymplConfigurationAdapterGeneric.Western1252.GetBytes(configContent),
                true);

            _currentToken = token;
        }
        else
        {
            OnSaveFinished(new ValueEventArgs<bool>(true));
        }
    }

    /// <summary>
    /// Unsubscribes from both sources only once. Later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            if (disposing)
            {
                _liveDevice.FileTransferStateChanged -=HandleManagedDeviceFileTransferStateChanged;
                _systemDevice.Model.AttributeChanged -=HandleSystemDeviceAttributeChanged;
            }

            _isDisposed = true;
        }
    }

    private void HandleManagedDeviceFileTransferStateChanged(object? sender,
        ENetFileTransferStateEventArgs e)
    {
        // Reference comparison; events from other uploads on the same live device, or from earlier
        // saves, are skipped.
        if (e.Token != _currentToken)
        {
            return;
        }

        // Only Completed and Failed end a save. All other states are intermediate and ignored.
        switch (e.CurrentState)
        {
            case ENetFileTransferState.Completed:
                OnSaveFinished(new ValueEventArgs<bool>(true));
                break;
            case ENetFileTransferState.Failed:
                OnSaveFinished(new ValueEventArgs<bool>(false));
                break;
        }
    }

    private void HandleSystemDeviceAttributeChanged(object? sender, AttributeEventArgs e)
    {
        // Only attributes owned by one of the tracked analog input interfaces trigger a save, and
        // that save is always forced.
        if (e.Attribute.Owner is IBusInterface busInterface && _inputInterfaces.Contains(busInterface))
        {
            StartSaveConfiguration(true);
        }
    }

    /// <summary>
    /// With no analog inputs this returns an empty string and allDefaults stays true.
    /// </summary>
    private string GetAnalogInputConfiguration(out bool allDefaults)
    {
        var configContent = string.Empty;
        allDefaults = true;
        for (var i = 0; i < _inputInterfaces.Count; i++)
        {
            var analogInput = _inputInterfaces[i];

            var thresholdOn = analogInput.GetAttributeValueOrDefault(
                AnalogIo.Topology.AnalogInputBusInterface.AttributeThresholdHigh);
            // == binds tighter than &, so each step ANDs the flag with one value-versus-initial
            // test. A single non-default value anywhere makes the result false.
            allDefaults = allDefaults & thresholdOn ==
                AnalogIo.Topology.AnalogInputBusInterface.AttributeThresholdHigh.
                    InitialValue;
            var thresholdOff = analogInput.GetAttributeValueOrDefault(
                AnalogIo.Topology.AnalogInputBusInterface.AttributeThresholdLow);
            allDefaults = allDefaults & thresholdOff ==
                AnalogIo.Topology.AnalogInputBusInterface.AttributeThresholdLow.
                    InitialValue;
            var digSlot = analogInput.GetAttributeValueOrDefault(
                AnalogIo.Topology.AnalogInputBusInterface.AttributeDigitalSlot);
            allDefaults = allDefaults & digSlot ==
                AnalogIo.Topology.AnalogInputBusInterface.AttributeDigitalSlot.
                    InitialValue;
            var eventDelta = analogInput.GetAttributeValueOrDefault(
                AnalogIo.Topology.AnalogInputBusInterface.AttributeEventDelta);
            allDefaults = allDefaults & eventDelta ==
                AnalogIo.Topology.AnalogInputBusInterface.AttributeEventDelta.
                    InitialValue;

            // Port sections count from 1: the first tracked interface becomes [Config.Port.1],
            // with its four values on separate CRLF-terminated lines.
            configContent += $"\r\n[Config.Port.{i + 1}]\r\n" + $"ThresholdOn={thresholdOn}\r\n"
                                                              + $"ThresholdOff={thresholdOff}\r\n"
                                                              + $"DigitalSlot={digSlot}\r\n"
                                                              + $"EventDelta={eventDelta}\r\n";
        }

        return configContent;
    }

    private void OnSaveFinished(ValueEventArgs<bool> e)
    {
        SaveFinished?.Invoke(this, e);
    }
}
