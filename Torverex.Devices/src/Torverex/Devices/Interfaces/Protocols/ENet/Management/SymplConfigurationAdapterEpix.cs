/*
 * Builds a SYMPL config.ini text and uploads it to the live device. The text holds the device
 * name, IP address, subnet mask and, when writable, the DHCP flag, followed by one section per DMX
 * master port. The constructor collects the DMX master bus interfaces, subscribes to file-transfer
 * and attribute-change events, then starts an unforced save. An unforced save uploads only when
 * some DMX value differs from its initial value; otherwise it reports success at once. The token
 * of the latest upload is kept, so that only that transfer's Completed or Failed state raises
 * SaveFinished with true or false.
 */
namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.Configuration;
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
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Torverex.Contracts.Internal.Common;

    /// <summary>
    /// Configuration adapter for the node types accepted by the constructor. It owns both event
    /// subscriptions until Dispose releases them.
    /// </summary>
    internal class SymplConfigurationAdapterEpix : ISymplConfigurationAdapter
    {
        #region Construction and destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="SymplConfigurationAdapterEpix"/> class.
        /// </summary>
        /// <param name="liveDevice">The live device.</param>
        /// <param name="systemDevice">The system device.</param>
        /// <param name="configuration">The configuration.</param>
        public SymplConfigurationAdapterEpix(LiveENet2InterfaceSympl liveDevice, ISystemDevice systemDevice, ENet2DeviceConfigurationSympl configuration)
        {
            // All three arguments are required, because the adapter stores them and subscribes to
            // events on two of them.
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

            // Only the listed SymplNodeTypes values pass; any other type is rejected before any
            // state is built.
            if ((systemDevice.Type != SymplNodeTypes.SymplDmx) &&
                (systemDevice.Type != SymplNodeTypes.SymplEpix) &&
                (systemDevice.Type != SymplNodeTypes.SymplPixel) &&
                (systemDevice.Type != SymplNodeTypes.DotXlq) &&
                (systemDevice.Type != SymplNodeTypes.AlDot_SP) &&
                (systemDevice.Type != SymplNodeTypes.AlDotXS_SP) &&
                (systemDevice.Type != SymplNodeTypes.AlDot_MP) &&
                (systemDevice.Type != SymplNodeTypes.AlDotXS_MP))
            {
                throw new ArgumentException(
                    "SymplConfigurationAdapterEpix can only be applied to SYMPL e:pix Nodes",
                    "systemDevice");
            }

            // Snapshot of the bus interfaces whose descriptor type is DmxMasterBusInterface.Type,
            // kept in device order. Position in this list becomes the port number in config.ini,
            // so position 0 is written as port 1.
            _dmxInterfaces = new List<IBusInterface>();
            for (int itIndex = 0; itIndex < systemDevice.BusInterfaces.Count; itIndex++)
            {
                if (systemDevice.BusInterfaces[itIndex].Descriptor.Type == DmxMasterBusInterface.Type)
                {
                    _dmxInterfaces.Add(systemDevice.BusInterfaces[itIndex]);
                }
            }

            _liveDevice = liveDevice;
            _systemDevice = systemDevice;
            _configuration = configuration;

            // These subscriptions are removed only by Dispose(true), so an undisposed adapter
            // stays reachable from the live device and the model.
            liveDevice.FileTransferStateChanged += this.HandleManagedDeviceFileTransferStateChanged;
            _systemDevice.Model.AttributeChanged += this.HandleSystemDeviceAttributeChanged;

            // No handler can be attached while the constructor runs, so a SaveFinished raised here
            // on the all-defaults path reaches no subscriber.
            StartSaveConfiguration(false);
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// The _isDisposed flag makes repeated calls harmless. Handlers are detached only when
        /// disposing is true; a false call just sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _liveDevice.FileTransferStateChanged -= this.HandleManagedDeviceFileTransferStateChanged;
                    _systemDevice.Model.AttributeChanged -= this.HandleSystemDeviceAttributeChanged;
                }

                _isDisposed = true;
            }
        }

        #endregion

        #region ISymplConfigurationAdapter interface

        /// <summary>
        /// Occurs when all the configuration values have been applied to the device.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        /// <summary>
        /// Rebuilds the complete file on each call and enqueues one upload unless the all-defaults
        /// shortcut applies. Completion is signalled later through
        /// HandleManagedDeviceFileTransferStateChanged, not by this method's return.
        /// </summary>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            string name = _configuration.GetPropertyValue<string>(_configuration.NameProperty);
            // The name is truncated only when it is non-null and a maximum length is set. For
            // example, "Stage Left Rack" (15 characters) with MaxLength 12 is written as "Stage
            // Left R".
            if ((name != null) && (_configuration.NameProperty.MaxLength.HasValue))
            {
                if (name.Length > _configuration.NameProperty.MaxLength.Value)
                {
                    name = name.Substring(0, _configuration.NameProperty.MaxLength.Value);
                }
            }

            IPAddress ipAddress = _configuration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress subnetMask = _configuration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            // The flag is read here but written only if CanWrite allows it below. A true value
            // gives DHCP="on".
            string dhcp = _configuration.GetPropertyValue<bool>(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? "on" : "off";

            string data = string.Concat
                (
                    "[Config.Device]\r\n",
                    "  Name=\"", name, "\"\r\n",
                    string.Format("  Ip=\"{0}\"\r\n", ipAddress),
                    string.Format("  Mask=\"{0}\"\r\n", subnetMask)
                );
            // When the property is not writable, the DHCP line is left out of the file entirely.
            if (_configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                data += "  DHCP=\"" + dhcp + "\"\r\n";
            }

            // The GetDmxConfiguration call sets allDefaults to true only if every tracked port has
            // every checked attribute at its initial value. With zero DMX interfaces it stays
            // true.
            bool allDefaults;  
            data += this.GetDmxConfiguration(out allDefaults);

            // With two ports, where only port 2 has a break length different from its initial
            // value, allDefaults is false and the file is uploaded even without forceFileUpload.
            if (!allDefaults || forceFileUpload)
            {
                // Upload the data to the SYMPL device
                // If the upload has already been submitted, we will get an exception. That means that there is still an upload
                // in progress that has not yet completed. We can ignore that (for now) because we will check if there is another
                // pending operation with the same path when the upload finishes.
                object token = new object();
                // The text is encoded with the code page 1252 encoding shared from
                // SymplConfigurationAdapterGeneric.
                _liveDevice.EnqueueFileUpload(token, "Device Configuration", "S:\\config.ini", ENetRunlevel.FileServices, false, SymplConfigurationAdapterGeneric.Western1252.GetBytes(data), true);
                // Replacing the token means the state events of any earlier upload no longer
                // match, so only the latest request can finish the save.
                _currentToken = token;
            }
            else
            {
                // Nothing is uploaded on this path, yet the save is still reported as successful.
                this.OnSaveFinished(new ValueEventArgs<bool>(true));
            }
        }

        #endregion


        #region Private Methods

        private void HandleManagedDeviceFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // The match is by reference against the object created in StartSaveConfiguration, so
            // events for other transfers on the same device are ignored.
            if (e.Token == _currentToken)
            {
                switch (e.CurrentState)
                {
                    // Completed is reported as success and Failed as failure; any other state
                    // raises nothing.
                    case ENetFileTransferState.Completed:
                        this.OnSaveFinished(new ValueEventArgs<bool>(true));
                        break;

                    case ENetFileTransferState.Failed:
                        this.OnSaveFinished(new ValueEventArgs<bool>(false));
                        break;
                }
            }
        }

        /// <summary>
        /// Any relevant attribute change on a tracked DMX port triggers a forced upload. Forcing
        /// means a change back to initial values is still written to the device, instead of taking
        /// the all-defaults shortcut.
        /// </summary>
        private void HandleSystemDeviceAttributeChanged(object sender, AttributeEventArgs systemDeviceAttributeEvent)
        {
            BusInterface busInterface = systemDeviceAttributeEvent.Attribute.Owner as BusInterface;
            // The owner must be a tracked DMX interface. Changes to the RDM-enabled flag and to
            // the offline image hash, data and has-image attributes for images 1 and 2 start no
            // save.
            if ((busInterface != null) && _dmxInterfaces.Contains(busInterface) && (systemDeviceAttributeEvent.Attribute.Descriptor != DmxMasterBusInterface.AttributeIsRdmEnabled) &&
                (systemDeviceAttributeEvent.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash1) &&
                (systemDeviceAttributeEvent.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageHash2) &&
                (systemDeviceAttributeEvent.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData1) &&
                (systemDeviceAttributeEvent.Attribute.Descriptor != DmxMasterBusInterface.AttributeOfflineImageData2) &&
                (systemDeviceAttributeEvent.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage1) &&
                (systemDeviceAttributeEvent.Attribute.Descriptor != DmxMasterBusInterface.AttributeHasOfflineImage2))
            {
                this.StartSaveConfiguration(true);
            }
        }

        /// <summary>
        /// Appends one [Config.Port.N] section per tracked interface, in list order, and folds
        /// every checked attribute into allDefaults with a logical AND. Returns an empty string
        /// when there are no DMX interfaces.
        /// </summary>
        private string GetDmxConfiguration(out bool allDefaults)
        {
            string data = string.Empty;
            allDefaults = true;

            for (int index = 0; index < _dmxInterfaces.Count; index++)
            {
                IAttributedElement busInterface = _dmxInterfaces[index];

                DmxDirection direction = busInterface.GetAttributeValueOrDefault<DmxDirection>(DmxMasterBusInterface.AttributeDirection);
                // Direction and receive length only affect allDefaults; neither is written into
                // the port section below.
                allDefaults &= (direction == DmxMasterBusInterface.AttributeDirection.InitialValue);

                int receiveLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeReceiveLength);
                allDefaults &= (receiveLength == DmxMasterBusInterface.AttributeReceiveLength.InitialValue);

                int breakLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeBreakLength);
                allDefaults &= (breakLength == DmxMasterBusInterface.AttributeBreakLength.InitialValue);

                int mabLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeMabLength);
                allDefaults &= (mabLength == DmxMasterBusInterface.AttributeMabLength.InitialValue);

                int rdmBreakLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeRdmBreakLength);
                allDefaults &= (rdmBreakLength == DmxMasterBusInterface.AttributeRdmBreakLength.InitialValue);

                int rdmMabLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeRdmMabLength);
                allDefaults &= (rdmMabLength == DmxMasterBusInterface.AttributeRdmMabLength.InitialValue);

                int rdmSwitchDelay = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeRdmSwitchDelay);
                allDefaults &= (rdmSwitchDelay == DmxMasterBusInterface.AttributeRdmSwitchDelay.InitialValue);

                int epixBreakLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeEpixBreakLength);
                allDefaults &= (epixBreakLength == DmxMasterBusInterface.AttributeEpixBreakLength.InitialValue);

                int epixMabLength = busInterface.GetAttributeValueOrDefault<int>(DmxMasterBusInterface.AttributeEpixMabLength);
                allDefaults &= (epixMabLength == DmxMasterBusInterface.AttributeEpixMabLength.InitialValue);

                SymplDmxStartupBehaviour startupBehavior = busInterface.GetAttributeValueOrDefault<SymplDmxStartupBehaviour>(DmxMasterBusInterface.AttributeStartupBehavior);
                allDefaults &= (startupBehavior == DmxMasterBusInterface.AttributeStartupBehavior.InitialValue);

                SymplDmxOfflineBehaviour offlineBehavior = busInterface.GetAttributeValueOrDefault<SymplDmxOfflineBehaviour>(DmxMasterBusInterface.AttributeOfflineBehavior);
                allDefaults &= (offlineBehavior == DmxMasterBusInterface.AttributeOfflineBehavior.InitialValue);

                // For index 0 with break length 176, this produces "[Config.Port.1]" followed by "
                // DMX_BRK=176". The startup and offline behaviour values are converted to text by
                // SymplConfigurationAdapterDmx.GetConfigString.
                data += string.Concat
                    (
                    string.Format("\r\n[Config.Port.{0}]\r\n", index + 1), // Note the +1 for the port index (we are zero-based, SYMPL is one-based).

                    string.Format("  DMX_BRK={0}\r\n", breakLength),
                    string.Format("  DMX_MAB={0}\r\n", mabLength),

                    string.Format("  RDM_BRK={0}\r\n", rdmBreakLength),
                    string.Format("  RDM_MAB={0}\r\n", rdmMabLength),
                    string.Format("  RDM_Delay={0}\r\n", rdmSwitchDelay),

                    string.Format("  EPIX_BRK={0}\r\n", epixBreakLength),
                    string.Format("  EPIX_MAB={0}\r\n", epixMabLength),

                    "  OnStartup=", SymplConfigurationAdapterDmx.GetConfigString(startupBehavior), "\r\n",
                    "  OnDisconnect=", SymplConfigurationAdapterDmx.GetConfigString(offlineBehavior), "\r\n");
            }

            return data;
        }

        #endregion

        #region Event Dispatchers

        /// <summary>
        /// Raises the <see cref="E:SaveFinished"/> event.
        /// </summary>
        /// <param name="eventArgs">The <see cref="Torverex.Contracts.Internal.Common.ValueEventArgs{bool}"/> instance containing the event data.</param>
        private void OnSaveFinished(ValueEventArgs<bool> eventArgs)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler<ValueEventArgs<bool>> handler = this.SaveFinished;
            handler?.Invoke(this, eventArgs);
        }

        #endregion


        #region Constants

        #endregion

        #region Structs

        #endregion

        #region Fields

        private readonly LiveENet2InterfaceSympl _liveDevice;
        private readonly ISystemDevice _systemDevice;
        private readonly ENet2DeviceConfigurationSympl _configuration;
        /// <summary>
        /// Fixed at construction. DMX master interfaces added to the system device later are
        /// neither written to config.ini nor watched for changes.
        /// </summary>
        private readonly List<IBusInterface> _dmxInterfaces;

        /// <summary>
        /// Identifies the upload whose outcome SaveFinished reports. It stays null until the first
        /// upload is enqueued.
        /// </summary>
        private object _currentToken;
        private bool _isDisposed;

        #endregion

        #region Properties
        #endregion
    }
}
