/*
 * Builds the text of a SYMPL.CFG configuration file for a DMX-capable Sympl device and uploads it
 * through the configuration product, reporting the outcome through SaveFinished. The constructor
 * collects the device's DMX master bus interfaces, subscribes to file transfer and attribute
 * change notifications, and runs a first, unforced save. That save uploads only when some port
 * attribute differs from its initial value; otherwise SaveFinished(true) is raised at once without
 * any transfer. Later changes to a collected port's attributes trigger forced uploads, and each
 * upload's Completed or Failed state, matched by its token, becomes SaveFinished true or false. K
 * removes both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

namespace A
{
    /// <summary>
    /// PimxDmx configuration saving operation.
    /// </summary>
    internal sealed class SymplDmxConfigurationSaveOperation : UZD
    {
        /// <summary>
        /// Torverex ENet2 configuration product.
        /// </summary>
        private readonly ZPY configurationProduct;

        /// <summary>
        /// Device to be configured.
        /// </summary>
        private readonly ISystemDevice device;

        /// <summary>
        /// ENet2 device configuration.
        /// </summary>
        private readonly ENet2DeviceConfigurationSympl deviceConfiguration;

        /// <summary>
        /// List holding the device's dmx master bus interfaces.
        /// </summary>
        private readonly List<Torverex.Devices.Contracts.Internal.Configuration.IBusInterface> masterBusInterfaces;

        /// <summary>
        /// File upload transfer state token.
        /// </summary>
        private object uploadToken;

        /// <summary>
        /// Indicates whether the operation is disposed.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Gets fired when the ENet2 configuration file got fully written.
        /// </summary>
        private EventHandler<ValueEventArgs<bool>> saveFinished;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configurationProduct">ENet2 configuration product.</param>
        /// <param name="device">Device to be configured.</param>
        /// <param name="deviceConfiguration">Device configuration.</param>
        public SymplDmxConfigurationSaveOperation(ZPY configurationProduct, ISystemDevice device, ENet2DeviceConfigurationSympl deviceConfiguration)
        {
            // Argument checks run before any field is set or any handler is registered, so a
            // rejected call leaves no subscription behind on the product or the device model.
            if (configurationProduct == null)
            {
                throw new ArgumentNullException("configurationProduct");
            }

            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (deviceConfiguration == null)
            {
                throw new ArgumentNullException("deviceConfiguration");
            }

            // Only these eight node types are accepted; any other device type is rejected even
            // when it has DMX master bus interfaces.
            if (device.Type != SymplNodeTypes.SymplDmx && device.Type != SymplNodeTypes.SymplEpix && device.Type != SymplNodeTypes.SymplPixel && device.Type != SymplNodeTypes.DotXlq && device.Type != SymplNodeTypes.AlDot_SP && device.Type != SymplNodeTypes.AlDotXS_SP && device.Type != SymplNodeTypes.AlDot_MP && device.Type != SymplNodeTypes.AlDotXS_MP)
            {
                throw new ArgumentException("The device is no PimxDmx.", "device");
            }

            // Gather master bus interfaces.
            masterBusInterfaces = new List<Torverex.Devices.Contracts.Internal.Configuration.IBusInterface>();
            // Ports are kept in the device's own order, which later sets the section numbers in
            // the file, so the first master interface found is written as [DmxPort 1].
            for (int x = 0; x < device.BusInterfaces.Count; ++x)
            {
                // Only interfaces whose descriptor type equals the DMX master type are kept; other
                // bus interfaces are neither written to the file nor watched for changes.
                if ((device.BusInterfaces[x].Descriptor.Type == DmxMasterBusInterface.Type))
                {
                    masterBusInterfaces.Add(device.BusInterfaces[x]);
                }
            }

            // These fields must be set before StartSaveConfiguration is called at the end of the
            // constructor, because that call reads configurationProduct, deviceConfiguration and
            // masterBusInterfaces.
            this.configurationProduct = configurationProduct;
            this.device = device;
            this.deviceConfiguration = deviceConfiguration;

            // Register event handlers.
            configurationProduct.FileTransferStateChanged += OnFileTransferStateChanged;
            ((IAttributedElement)device).Model.AttributeChanged += OnAttributeChanged;

            // Enqueue file upload.
            StartSaveConfiguration(false);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void K()
        {
            // Only public entry for cleanup; it always passes true, so both event subscriptions
            // are removed.
            Dispose(true);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposeManagedResources">Flag indicating whether containing
        /// unmanaged resources should be disposed resp. unreferenced (parameter is not
        /// necessarily compatible with the result of IDisposable.IsDisposed).</param>
        protected void Dispose(bool disposeManagedResources)
        {
            // The flag makes repeated calls harmless: the handlers are removed at most once, and
            // later calls do nothing.
            if (!isDisposed)
            {
                // With false, only the disposed flag is set and both handlers stay registered.
                if (disposeManagedResources)
                {
                    // Unregister event handlers.
                    this.configurationProduct.FileTransferStateChanged -= OnFileTransferStateChanged;
                    ((IAttributedElement)this.device).Model.AttributeChanged -= OnAttributeChanged;
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// Gets fired when the ENet2 configuration file got fully written.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished
        {
            // Lock-free subscription: Delegate.Combine builds a new invocation list, and
            // CompareExchange stores it only if saveFinished still holds the list the combination
            // was built from.
            add
            {
                var current = saveFinished;
                EventHandler<ValueEventArgs<bool>> previous;

                do
                {
                    previous = current;
                    var combined = (EventHandler<ValueEventArgs<bool>>)Delegate.Combine(previous, value);
                    // CompareExchange returns the value the field actually held; if another thread
                    // changed it in between, the loop retries with that newer list so no
                    // concurrent subscription is lost.
                    current = Interlocked.CompareExchange(ref saveFinished, combined, previous);
                }
                while (current != previous);
            }

            // Same retry scheme as add; removing a handler that was never added leaves the list as
            // it was.
            remove
            {
                var current = saveFinished;
                EventHandler<ValueEventArgs<bool>> previous;

                do
                {
                    previous = current;
                    var removed = (EventHandler<ValueEventArgs<bool>>)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref saveFinished, removed, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Starts the upload of a configuration file for the ENet2 device.
        /// </summary>
        /// <param name="forceFileUpload">Forces the upload of a configuration file.
        /// Should be used when extended device information gets modified.</param>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            // Retrieve device name.
            string name = deviceConfiguration.GetPropertyValue(deviceConfiguration.NameProperty);

            // A null name skips truncation; the concatenation below then writes Name="" because a
            // null string joins as empty.
            if (name != null)
            {
                if (deviceConfiguration.NameProperty.MaxLength.HasValue)
                {
                    // Truncation keeps the leading characters, for example a MaxLength of 8 turns
                    // a 12-character name "StageLeftDmx" into "StageLef".
                    if (name.Length > deviceConfiguration.NameProperty.MaxLength.Value)
                    {
                        name = name.Substring(0, deviceConfiguration.NameProperty.MaxLength.Value);
                    }
                }
            }

            // Retrieve device settings.
            IPAddress ipAddress = deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            // The boolean is spelled out in lowercase as "true" or "false" for the file.
            string enableDhcp = deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "true" : "false";

            bool skipUploadFile;
            // Lines end in CRLF and sections are separated by an empty line; string.Format writes
            // a null address as an empty value after the equals sign.
            string content = String.Empty +
                "[Device]\r\n" +
                "Name=\"" + name + "\"\r\n" +
                "\r\n" +
                "[Network]\r\n" +
                string.Format("IpAddress={0}\r\n", ipAddress) +
                string.Format("SubnetMask={0}\r\n", subnetMask);
            // The EnableDhcp line, and the blank line closing the [Network] section, are written
            // only when the property is writable for this device.
            if (deviceConfiguration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                content = content +
                    "EnableDhcp=" + enableDhcp + "\r\n" +
                    "\r\n";
            }

            // The port sections are always generated and appended; skipUploadFile only decides
            // below whether they are sent.
            content = content + GetMasterBusInterfaceConfiguration(out skipUploadFile);
            // A forced call uploads even when every port holds its initial values, so a port that
            // is changed back to its defaults is still written to the device.
            if (skipUploadFile == false || forceFileUpload == true)
            {
                // A new token object per upload means transfer notifications are matched by
                // reference, and states reported for an earlier upload stop matching once a newer
                // one is enqueued.
                object obj = new object();
                // The text is encoded with the code page 1252 encoding shared with
                // SymplConfigurationSaveOperation, and the upload targets the same /SYMPL.CFG
                // path.
                this.configurationProduct.EnqueueFileUpload(obj, "/SYMPL.CFG", "Device configuration.", ENetRunlevel.Rlvl1, false, SymplConfigurationSaveOperation.ConfigurationFileEncoding.GetBytes(content), true);
                this.uploadToken = obj;
            }
            else
            {
                // When nothing differs from the initial values and no upload is forced, success is
                // reported at once and uploadToken keeps its earlier value.
                OnSaveFinished(new ValueEventArgs<bool>(true));
            }
        }

        /// <summary>
        /// Retrieves the configuration of the device's master bus interfaces (DMX output ports).
        /// </summary>
        /// <param name="skipUploadFile">Indicates whether the upload of a configuration file is required.
        /// In the file, the parameters of all master bus interfaces need to be specified.</param>
        /// <returns>Content of the upload file.</returns>
        private string GetMasterBusInterfaceConfiguration(out bool skipUploadFile)
        {
            string content = string.Empty;
            // Starts true and is cleared as soon as any checked attribute of any port differs from
            // its initial value; with no master ports the result is an empty string and true.
            skipUploadFile = true;

            for (int index = 0; index < masterBusInterfaces.Count; index++)
            {
                // Each port is read through its attribute element; GetAttributeValueOrDefault
                // supplies the value checked and written below.
                IAttributedElement element = (IAttributedElement)masterBusInterfaces[index];

                DmxDirection direction = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeDirection);
                // Direction and receive length take part in the skip decision even though neither
                // is written to the port section below.
                skipUploadFile = skipUploadFile && (direction == DmxMasterBusInterface.AttributeDirection.InitialValue);

                int receiveLength = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeReceiveLength);
                // Once skipUploadFile is false, the && short-circuits the comparison, but every
                // value is still read because each one is needed for the file text.
                skipUploadFile = skipUploadFile && (receiveLength == DmxMasterBusInterface.AttributeReceiveLength.InitialValue);

                int breakLength = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeBreakLength);
                skipUploadFile = skipUploadFile && (breakLength == DmxMasterBusInterface.AttributeBreakLength.InitialValue);

                int mabLength = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeMabLength);
                skipUploadFile = skipUploadFile && (mabLength == DmxMasterBusInterface.AttributeMabLength.InitialValue);

                int rdmBreakLength = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeRdmBreakLength);
                skipUploadFile = skipUploadFile && (rdmBreakLength == DmxMasterBusInterface.AttributeRdmBreakLength.InitialValue);

                int rdmMabLength = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeRdmMabLength);
                skipUploadFile = skipUploadFile && (rdmMabLength == DmxMasterBusInterface.AttributeRdmMabLength.InitialValue);

                int rdmSwitchDelay = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeRdmSwitchDelay);
                skipUploadFile = skipUploadFile && (rdmSwitchDelay == DmxMasterBusInterface.AttributeRdmSwitchDelay.InitialValue);

                int epixBreakLength = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeEpixBreakLength);
                skipUploadFile = skipUploadFile && (epixBreakLength == DmxMasterBusInterface.AttributeEpixBreakLength.InitialValue);

                int epixMabLength = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeEpixMabLength);
                skipUploadFile = skipUploadFile && (epixMabLength == DmxMasterBusInterface.AttributeEpixMabLength.InitialValue);

                SymplDmxStartupBehaviour startupBehavior = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeStartupBehavior);
                skipUploadFile = skipUploadFile && (startupBehavior == DmxMasterBusInterface.AttributeStartupBehavior.InitialValue);

                SymplDmxOfflineBehaviour offlineBehavior = element.GetAttributeValueOrDefault(DmxMasterBusInterface.AttributeOfflineBehavior);
                // Eleven attributes in total are compared for each port, so a single changed value
                // on any port is enough to require an upload.
                skipUploadFile = skipUploadFile && (offlineBehavior == DmxMasterBusInterface.AttributeOfflineBehavior.InitialValue);

                // One section per port, numbered from 1: index 0 gives [DmxPort 1], index 1 gives
                // [DmxPort 2], each ended by an empty line.
                content +=
                    string.Format("[DmxPort {0}]\r\n", index + 1) +
                    string.Format("BreakLength={0}\r\n", breakLength) +
                    string.Format("MabLength={0}\r\n", mabLength) +
                    string.Format("RdmBreakLength={0}\r\n", rdmBreakLength) +
                    string.Format("RdmMabLength={0}\r\n", rdmMabLength) +
                    string.Format("RdmSwitchDelay={0}\r\n", rdmSwitchDelay) +
                    string.Format("EpixBreakLength={0}\r\n", epixBreakLength) +
                    string.Format("EpixMabLength={0}\r\n", epixMabLength) +
                    "StartupBehavior=" + VPY.D(startupBehavior) + "\r\n" +
                    "OfflineBehavior=" + VPY.D(offlineBehavior) + "\r\n" +
                    "\r\n";
            }

            // The returned text covers all master ports, not only the changed ones, because the
            // file has to list the parameters of every port.
            return content;
        }

        /// <summary>
        /// Invokes the save finished event.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        private void OnSaveFinished(ValueEventArgs<bool> args)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot leave a null to invoke.
            var handler = saveFinished;
            if (handler != null)
            {
                // Handlers run on whichever thread raised the transfer state change, the attribute
                // change, or the save call itself.
                handler(this, args);
            }
        }

        /// <summary>
        /// Is called when the file transfer state of an enqueued file upload changed.
        /// </summary>
        /// <param name="sender">Sender of the notification.</param>
        /// <param name="e">Event arguments</param>
        private void OnFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Tokens are compared by reference, so notifications for uploads enqueued by other
            // operations on the same product are ignored.
            if (e.Token == uploadToken)
            {
                // Only the final states end the save; all other reported states leave SaveFinished
                // unraised.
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

        /// <summary>
        /// Is called when an device attribute has changed.
        /// </summary>
        /// <param name="sender">Sender of the notification.</param>
        /// <param name="e">Event arguments</param>
        private void OnAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Changes to attributes whose owner is not of this type, such as device-level
            // attributes, never start a save.
            var busInterface = e.Attribute.Owner as BRD;

            // Only changes on the collected master ports count; the RDM-enabled flag and the hash,
            // data and presence attributes of both offline images are excluded and start no
            // upload.
            if ((busInterface != null) && (masterBusInterfaces.Contains((Torverex.Devices.Contracts.Internal.Configuration.IBusInterface)busInterface)) && (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeIsRdmEnabled
                                                                                     && (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash1)
                                                                                     && (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash2)
                                                                                     && (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData1)
                                                                                     && (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData2)
                                                                                     && (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage1)
                                                                                     && (e.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage2)))
            {
                // Forced, so that the file is uploaded even when the change returns every port to
                // its initial values.
                StartSaveConfiguration(true);
            }
        }
    }
}
