/*
 * Keeps a live Ethernet pixel node's configuration file in step with the device model. The
 * constructor collects the DMX master bus interfaces and subscribes to the interface's
 * file-transfer events and the model's attribute changes. It then runs a first save, which uploads
 * only if some bus attribute differs from its initial value. StartSaveConfiguration builds a text
 * file from the name, IP address, subnet mask, an optional DHCP switch and one block per DMX bus,
 * enqueues it under a fresh token and keeps that token. The transfer handler raises SaveFinished
 * only for events carrying the latest token, and Dispose removes both subscriptions.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;

#endregion

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    /// <summary>
    /// Provides the means to bind the configuration of a managed node from the device manager
    /// to a live device. Configuration changes of the device manager are instantly applied
    /// on the managed node without the need for a configuration push.
    /// </summary>
    internal sealed class EthernetSympholight2ConfigurationAdapter : ISymplConfigurationAdapter, IDisposable
    {
        #region Private fields

        private readonly ILiveENet2InterfaceSympl enetInterface;
        private readonly SystemDevice systemDevice;
        private readonly ENet2DeviceConfigurationSympl configuration;
        /// <summary>
        /// DMX master bus interfaces, collected once in the constructor; their list order gives the
        /// bus numbers in the file, and membership decides which attribute changes trigger a new
        /// save.
        /// </summary>
        private readonly List<Devices.Contracts.Internal.Configuration.IBusInterface> dmxBusInterfaces;
        /// <summary>
        /// Token of the most recent upload, compared by reference; each save replaces it, so
        /// transfer events for earlier uploads no longer raise SaveFinished.
        /// </summary>
        private object fileToken;
        private bool disposed;

        #endregion


        #region Constructor / Destructor

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="enetInterface">The interface to use.</param>
        /// <param name="systemDevice">The system device with the device model to manipulate.</param>
        /// <param name="configuration">The configuration to use.</param>
        public EthernetSympholight2ConfigurationAdapter(ILiveENet2InterfaceSympl enetInterface,
                                                        SystemDevice systemDevice,
                                                        ENet2DeviceConfigurationSympl configuration)
        {
            if(enetInterface == null)
            {
                throw new ArgumentNullException(nameof(enetInterface));
            }

            if(systemDevice == null)
            {
                throw new ArgumentNullException(nameof(systemDevice));
            }

            if(configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Any other node type is rejected here, before any field is set or any event is
            // subscribed.
            if (systemDevice.Type != SymplNodeTypes.SymplPixel)
            {
                throw new ArgumentException("Only Sympholight 2 Pixel device are supported by this configuration adapter.", nameof(systemDevice));
            }

            this.dmxBusInterfaces = new List<Devices.Contracts.Internal.Configuration.IBusInterface>();
            // Bus interfaces of other descriptor types are skipped, so they are neither written to
            // the file nor able to trigger a save.
            for (int i = 0; i < systemDevice.BusInterfaces.Count; i++)
            {
                if (systemDevice.BusInterfaces[i].Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    this.dmxBusInterfaces.Add(systemDevice.BusInterfaces[i]);
                }
            }
            
            this.enetInterface = enetInterface;
            this.systemDevice = systemDevice;
            this.configuration = configuration;

            // Register for device configuration changes on engine upload events
            enetInterface.FileTransferStateChanged += OnLiveENetDeviceFileTransferStateChanged;
            systemDevice.Model.AttributeChanged += OnSystemDeviceModelAttributeChanged;

            // Both subscriptions come first so that the state changes of this initial upload reach
            // the handler; passing false means no upload happens when every DMX bus attribute is
            // at its initial value, and SaveFinished is raised with true instead.
            StartSaveConfiguration(false);
        }

        /// <summary>
        /// Destroys the current instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing"><b>true</b> to destroy the engines and other resources
        ///                         correctly, or <b>false</b> to ignore it.</param>
        protected void Dispose(bool disposing)
        {
            // Repeated calls return here, so the handlers are removed at most once.
            if(disposed)
            {
                return;
            }

            // With disposing false only the flag is set and both subscriptions stay in place.
            if (disposing)
            {
                // Deregister from device configuration events
                enetInterface.FileTransferStateChanged -= OnLiveENetDeviceFileTransferStateChanged;
                systemDevice.Model.AttributeChanged -= OnSystemDeviceModelAttributeChanged;
            }

            disposed = true;
        }

        #endregion


        #region Event overwrites

        /// <summary>
        /// Event fired when the saving the configuration is done
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        #endregion


        #region Methods

        /// <summary>
        /// Starts the upload of the configuration file. If a configuration file upload
        /// is already running it will be aborted.
        /// </summary>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            String deviceName = configuration.GetPropertyValue(configuration.NameProperty);

            // cut device name if DeviceNameProperty.MaxLength is set
            if (deviceName != null &&
                configuration.NameProperty.MaxLength.HasValue &&
                deviceName.Length > configuration.NameProperty.MaxLength.Value)
            {
                // For example, with a MaxLength of 16 a 20-character name keeps its first 16
                // characters; a null name skips this and interpolates as an empty string, giving
                // area "".
                deviceName = deviceName.Substring(0, configuration.NameProperty.MaxLength.Value);
            }

            IPAddress ipAddress = configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.SubnetMaskProperty);

            // The DHCP value is always read but is written only when the property is writable, as
            // checked below.
            String onOffValue = configuration.GetPropertyValue(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "on" : "off";

            bool attributesOnDefault;
            // The file is a sequence of newline-terminated "key value" lines, starting with the
            // device area and followed by the DMX blocks.
            String deviceArea = $"area \"{deviceName}\"\n" +
                                String.Format("ip-address {0:D}\n", ipAddress) +
                                String.Format("subnet-mask {0:D}\n", subnetMask);

            // only add changeable parameters
            if (configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                deviceArea += $"{"enable-dhcp"} {onOffValue}\n";
            }

            // Only the DMX bus attributes feed attributesOnDefault; name, IP address, subnet mask
            // and DHCP do not, so with forceFileUpload false a non-default name alone does not
            // cause an upload.
            deviceArea += GetDmxAreaContent(out attributesOnDefault);

            // An upload happens when any bus attribute differs from its initial value or when the
            // caller forces it; otherwise the save counts as finished at once.
            if(attributesOnDefault == false || forceFileUpload)
            {
                // start upload and store the token of the transaction
                object token = new object();

                // A new object per call makes each token unique by reference, and the whole file
                // text is encoded to bytes in one go.
                enetInterface.EnqueueFileUpload(token, SymplProNodeTypes.ENetConfigurationFileName, SymplProNodeTypes.ENetConfigurationFilename, ENetRunlevel.Application, false, EncodingHelper.ToConfigurationFile.GetBytes(deviceArea), true);
                // Storing the token after enqueueing redirects the transfer handler to this
                // upload.
                fileToken = token;
            }
            else
            {
                // Nothing was sent, so success is reported directly without waiting for a transfer
                // event.
                OnSaveFinished(new ValueEventArgs<bool>(true));
            }
        }

        #endregion


        #region Event handling

        private void OnLiveENetDeviceFileTransferStateChanged(object sender, Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs.ENetFileTransferStateEventArgs e)
        {
            // Reference comparison: only events for the upload whose token is stored in fileToken
            // count.
            if(e.Token == fileToken)
            {
                // Only Completed and Failed end a save; intermediate states are ignored.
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
        }

        private void OnSystemDeviceModelAttributeChanged(object sender, Devices.Contracts.Internal.Configuration.EventArgs.AttributeEventArgs e)
        {
            // recalculate parameter file on dmx bus change
            if(e.Attribute.Owner is BusInterface ownerBus && dmxBusInterfaces.Contains(ownerBus))
            {
                // only when no offline images are updated
                if (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash1 &&
                    e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash2 &&
                    e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData1 &&
                    e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData2 &&
                    e.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage1 &&
                    e.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage2)
                {
                    // Forced, so even a change back to every initial value uploads a file rather
                    // than only reporting success.
                    StartSaveConfiguration(true);
                }
            }
        }

        #endregion


        #region Utility functions

        private string GetDmxAreaContent(out bool attributesOnDefault)
        {
            String dmxContent = String.Empty;
            // Starts true and is ANDed with one comparison per attribute, so a single non-default
            // value on any bus makes it false; with no DMX buses it stays true and the content is
            // empty.
            attributesOnDefault = true;

            // Master bus interface
            for (int i = 0; i < this.dmxBusInterfaces.Count; i++)
            {
                IAttributedElement bus = this.dmxBusInterfaces[i];
                DmxDirection direction = bus.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeDirection);
                // Each value is compared with its descriptor's InitialValue, using the value
                // GetAttributeValueOrDefault returns when the attribute is unset.
                attributesOnDefault = attributesOnDefault && direction == DmxMasterBusInterface.AttributeDirection.InitialValue;

                int receiveLength = bus.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeReceiveLength);
                attributesOnDefault = attributesOnDefault && receiveLength == DmxMasterBusInterface.AttributeReceiveLength.InitialValue;

                int breakLength = bus.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeBreakLength);
                attributesOnDefault = attributesOnDefault && breakLength == DmxMasterBusInterface.AttributeBreakLength.InitialValue;

                int mabLength = bus.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeMabLength);
                attributesOnDefault = attributesOnDefault && mabLength == DmxMasterBusInterface.AttributeMabLength.InitialValue;

                int epixBreakLength = bus.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeEpixBreakLength);
                attributesOnDefault = attributesOnDefault && epixBreakLength == DmxMasterBusInterface.AttributeEpixBreakLength.InitialValue;

                int epixMabLength = bus.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeEpixMabLength);
                attributesOnDefault = attributesOnDefault && epixMabLength == DmxMasterBusInterface.AttributeEpixMabLength.InitialValue;

                SymplDmxStartupBehaviour startupBehavior = bus.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeStartupBehavior);
                attributesOnDefault = attributesOnDefault && startupBehavior == DmxMasterBusInterface.AttributeStartupBehavior.InitialValue;

                SymplDmxOfflineBehaviour offlineBehavior = bus.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeOfflineBehavior);
                attributesOnDefault = attributesOnDefault && offlineBehavior == DmxMasterBusInterface.AttributeOfflineBehavior.InitialValue;

                // Buses are numbered from 1 in list order, so the second captured interface writes
                // "bus dmx 2"; the break and MAB lengths map to the receive lines and the Epix
                // lengths map to the trailer lines.
                dmxContent += $"bus dmx {i + 1}\n" +
                           $"line-receive-break-length {breakLength}\n" +
                           $"line-receive-mab-length {mabLength}\n" +
                           $"line-trailer-break-length {epixBreakLength}\n" +
                           $"line-trailer-mab-length {epixMabLength}\n" +
                           $"data-startup-mode {SymplConfigurationAdapterDmx.GetConfigString(startupBehavior)}\n" +
                           $"data-offline-mode {SymplConfigurationAdapterDmx.GetConfigString(offlineBehavior)}\n";
            }

            return dmxContent;
        }

        /// <summary>
        /// Fires the save finished event if at least one of its handlers has been registered.
        /// </summary>
        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            // The null-conditional call means nothing happens when no handler is attached; the
            // event carries true for success and false for a failed transfer.
            SaveFinished?.Invoke(this, e);
        }

        #endregion
    }
}
