/*
 * Builds an INI-style configuration file for a SYMPL pixel node and uploads it to the live device
 * as S:\config.ini. The [Config.Device] section comes from the configuration's name, IP address,
 * subnet mask and DHCP properties. One [Config.Port.N] section is added for each DMX master bus
 * interface found on the system device at construction. The constructor runs a first, unforced
 * save, and later attribute changes on those interfaces trigger forced re-saves. Each upload is
 * tagged with a fresh token, and its outcome is reported once through SaveFinished. Dispose
 * detaches both event handlers, which stops any further re-saves.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    ///     Facilitates SYMPL configuration+save using the device's live connection.
    /// </summary>
    internal class SymplConfigurationAdapterPixel : Torverex.Devices.ENet.Management.ISymplConfigurationAdapter
    {
        /// <summary>
        /// Supplies the name, IP, mask and DHCP values, the name's optional maximum length and
        /// whether DHCP is writable.
        /// </summary>
        private readonly Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl _configuration;

        /// <summary>
        /// Snapshot of the system device's DMX master bus interfaces, kept in BusInterfaces order;
        /// an interface's list index plus one is its port number in the file, and the list also
        /// filters attribute-change events.
        /// </summary>
        private readonly List<IBusInterface> _dmxInterfaces;
        private readonly LiveENet2InterfaceSympl _liveDevice;
        private readonly SystemDevice _systemDevice;
        /// <summary>
        /// Identity of the most recent upload; each new upload replaces it, so transfer events that
        /// carry an older token are ignored.
        /// </summary>
        private object _currentToken;
        /// <summary>
        /// Guards Dispose so the handlers are detached at most once.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        ///     Constructs a new <see cref="SymplConfigurationAdapterPixel" />.
        /// </summary>
        /// <param name="liveDevice">The device to which to apply configuration changes.</param>
        /// <param name="systemDevice">File upload-relevant system configuration.</param>
        /// <param name="configuration">Device properties and their states/values.</param>
        /// <exception cref="ArgumentNullException"><paramref name="liveDevice" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="systemDevice" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="configuration" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="systemDevice" /> is not a <see cref="SymplNodeTypes.SymplPixel">SYMPL pixel Node.</see>
        /// </exception>
        public SymplConfigurationAdapterPixel(LiveENet2InterfaceSympl liveDevice, SystemDevice systemDevice,
            Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl configuration)
        {
            // The null checks run before the type check because that check dereferences
            // systemDevice.
            if (liveDevice == null)
            {
                throw new ArgumentNullException("liveDevice");
            }

            if (systemDevice == null)
            {
                throw new ArgumentNullException("systemDevice");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (systemDevice.Type != SymplNodeTypes.SymplPixel)
            {
                throw new ArgumentException("SymplConfigurationAdapterPixel can only be applied to SYMPL pixel Nodes",
                    "systemDevice");
            }

            // Only interfaces whose descriptor type matches DmxMasterBusInterface.Type are kept;
            // e.g. interfaces [other, DMX, DMX] give Config.Port.1 and Config.Port.2, and
            // interfaces added after construction are never included.
            _dmxInterfaces = new List<IBusInterface>();
            // ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0; i < systemDevice.BusInterfaces.Count; i++)
            {
                if (systemDevice.BusInterfaces[i].Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    _dmxInterfaces.Add(systemDevice.BusInterfaces[i]);
                }
            }

            _liveDevice = liveDevice;
            _systemDevice = systemDevice;
            _configuration = configuration;

            // Both handlers are attached before the initial save; each subscription here has a
            // matching removal in Dispose(bool).
            liveDevice.FileTransferStateChanged += HandleManagedDeviceFileTransferStateChanged;
            systemDevice.Model.AttributeChanged += HandleSystemDeviceAttributeChanged;

            // First save is unforced, so it uploads only if some DMX port attribute differs from
            // its initial value.
            StartSaveConfiguration(false);
        }

        /// <summary>
        ///     Releases all resources used by this <see cref="SymplConfigurationAdapterPixel" />.
        /// </summary>
        public void Dispose()
        {
            // Only the deterministic path is used here; it detaches the handlers and marks the
            // adapter disposed.
            Dispose(true);
        }

        /// <summary>
        ///     Stops saving this <see cref="SymplConfigurationAdapterPixel" />.
        /// </summary>
        /// <param name="disposing">
        ///     <see langword="true" /> if being called as part of a deterministic dispose operation. (Not a
        ///     finalizer -based GC)
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing once the flag is set.
            if (!_isDisposed)
            {
                // When disposing is false only the flag is set and the handlers stay attached.
                if (disposing)
                {
                    _liveDevice.FileTransferStateChanged -= HandleManagedDeviceFileTransferStateChanged;
                    _systemDevice.Model.AttributeChanged -= HandleSystemDeviceAttributeChanged;
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        ///     Occurs when the adapter has finished saving the device SYMPL configuration file.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        /// <summary>
        ///     Starts (re)saving the device configuration file adapted from the device properties supplied to the constructor.
        /// </summary>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            // Almost everything that _configuration contains will be written to the properties file. Any that
            // are not simply will not be written, and will be left untouched from whatever they currently are.
            string name = _configuration.GetPropertyValue(_configuration.NameProperty);
            // A null name is left as it is, and concatenating it later writes Name="". A longer
            // name is cut to MaxLength; e.g. MaxLength 8 turns "StageLeftRig" into "StageLef".
            if (name != null)
            {
                if (_configuration.NameProperty.MaxLength.HasValue)
                {
                    if (name.Length > _configuration.NameProperty.MaxLength.Value)
                    {
                        name = name.Substring(0, _configuration.NameProperty.MaxLength.Value);
                    }
                }
            }

            // string.Format writes each address through its ToString; a null value becomes an
            // empty string, giving Ip="" or Mask="".
            IPAddress ipAddress = _configuration.GetPropertyValue(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = _configuration.GetPropertyValue(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            // The "on"/"off" text is computed even when the DHCP line is later left out.
            string dhcp = _configuration.GetPropertyValue(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "on" : "off";

            bool allDefaults;
            // Each line ends in CRLF and each value is indented by two spaces inside its section.
            string content = "[Config.Device]\r\n" +
                             "  Name=\"" + name + "\"\r\n" +
                             string.Format("  Ip=\"{0}\"\r\n", ipAddress) +
                             string.Format("  Mask=\"{0}\"\r\n", subnetMask);
            // The DHCP line is written only when the property is writable.
            if (_configuration.CanWrite(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                content += "  DHCP=\"" + dhcp + "\"\r\n";
            }
            // The port sections follow the device section, and the same pass decides whether any
            // port value differs from its default.
            content += GetDmxConfiguration(out allDefaults);
            // Device-section values alone never cause an upload; with default ports and no
            // forcing, success is reported without sending anything.
            if (!allDefaults || forceFileUpload)
            {
                // A new object is created for each upload so that the reference comparison in the
                // transfer handler matches only this upload.
                object token = new object();
                // The text is encoded with SymplConfigurationAdapterGeneric.Western1252 and
                // queued, so this method returns before the transfer finishes.
                _liveDevice.EnqueueFileUpload(token, "Device Configuration", "S:\\config.ini", Torverex.Devices.Contracts.Internal.Enet.Protocol.ENetRunlevel.Zero, false, SymplConfigurationAdapterGeneric.Western1252.GetBytes(content), true);
                // The token is stored only after enqueuing, and from then on it marks this upload
                // as the current one.
                _currentToken = token;
            }
            else
            {
                // Nothing needs uploading, so success is reported at once, on the calling thread.
                OnSaveFinished(new ValueEventArgs<bool>(true));
            }
        }

        private void HandleManagedDeviceFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Reference comparison on object; events for other uploads on the same live device are
            // ignored.
            if (e.Token == _currentToken)
            {
                switch (e.CurrentState)
                {
                    case Torverex.Devices.Contracts.Internal.Enet.Management.ENetFileTransferState.Completed:
                        OnSaveFinished(new ValueEventArgs<bool>(true));
                        break;

                    case Torverex.Devices.Contracts.Internal.Enet.Management.ENetFileTransferState.Failed:
                        OnSaveFinished(new ValueEventArgs<bool>(false));
                        break;

                    // Intermediate transfer states raise nothing. Exactly one SaveFinished follows
                    // per upload: Completed gives true, Failed gives false.
                    default:
                        return;
                }
            }
        }

        private void HandleSystemDeviceAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Only attribute changes on one of this node's collected DMX interfaces are
            // considered; any other owner is skipped.
            var busInterface = e.Attribute.Owner as Torverex.Devices.Configuration.BusInterface;
            if (busInterface != null)
            {
                if (_dmxInterfaces.Contains(busInterface))
                {
                    // Offline image hash changes never trigger a save. Every other attribute not
                    // excluded here forces one, including attributes that are not written to the
                    // file.
                    if (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash1
                        && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash2)
                    {
                        // These are the file references. We don't want to resend content to the device, just the new filename.
                        if (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData1
                            && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData2
                            && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage1
                            && e.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage2)
                        {
                            // Forced so the file is sent even when every port value has returned
                            // to its default.
                            StartSaveConfiguration(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads eight attributes from each DMX interface and folds whether each equals its
        /// InitialValue into allDefaults. With no interfaces it returns an empty string and
        /// allDefaults stays true. Direction and receive length affect only allDefaults and are not
        /// written.
        /// </summary>
        private string GetDmxConfiguration(out bool allDefaults)
        {
            var output = string.Empty;
            allDefaults = true;
            for (int i = 0; i < _dmxInterfaces.Count; i++)
            {
                // The direct cast throws InvalidCastException if an interface is not an
                // IAttributedElement.
                var current = (IAttributedElement) _dmxInterfaces[i];
                var direction = current.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeDirection);
                // Once any attribute differs from its initial value, allDefaults stays false for
                // the rest of the loop.
                allDefaults = allDefaults && direction == DmxMasterBusInterface.AttributeDirection.InitialValue;

                var receiveLength = current.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeReceiveLength);
                allDefaults = allDefaults && receiveLength == DmxMasterBusInterface.AttributeReceiveLength.InitialValue;

                var breakLength = current.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeBreakLength);
                allDefaults = allDefaults && breakLength == DmxMasterBusInterface.AttributeBreakLength.InitialValue;

                var mabLength = current.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeMabLength);
                allDefaults = allDefaults && mabLength == DmxMasterBusInterface.AttributeMabLength.InitialValue;

                var epixBreakLength = current.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeEpixBreakLength);
                allDefaults = allDefaults && epixBreakLength == DmxMasterBusInterface.AttributeEpixBreakLength.InitialValue;

                var epixMabLength = current.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeEpixMabLength);
                allDefaults = allDefaults && epixMabLength == DmxMasterBusInterface.AttributeEpixMabLength.InitialValue;

                var startupBehaviour = current.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeStartupBehavior);
                allDefaults = allDefaults && startupBehaviour == DmxMasterBusInterface.AttributeStartupBehavior.InitialValue;

                var offlineBehaviour = current.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeOfflineBehavior);
                allDefaults = allDefaults && offlineBehaviour == DmxMasterBusInterface.AttributeOfflineBehavior.InitialValue;

                // Ports are numbered from 1. The startup and offline values are turned into text
                // by SymplConfigurationAdapterDmx.GetConfigString.
                output += string.Format("\r\n[Config.Port.{0}]\r\n", i + 1) +
                          string.Format("  DMX_BRK={0}\r\n", breakLength) +
                          string.Format("  DMX_MAB={0}\r\n", mabLength) +
                          string.Format("  EPIX_BRK={0}\r\n", epixBreakLength) +
                          string.Format("  EPIX_MAB={0}\r\n", epixMabLength) +
                          "  OnStartup=" + SymplConfigurationAdapterDmx.GetConfigString(startupBehaviour) + "\r\n" +
                          "  OnDisconnect=" + SymplConfigurationAdapterDmx.GetConfigString(offlineBehaviour) + "\r\n";
            }
            return output;
        }

        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if
            // the last subscriber is removed in between.
            var handler = SaveFinished;
            if (handler != null) handler(this, e);
        }
    }
}
