using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Interfaces.Dmx
{
    using System.Threading;

    using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
    using Torverex.Devices.Interfaces.Dmx.Topology;

    /// <summary>
    /// Provides a proxy for accessing DMX interfaces with RDM support.
    /// </summary>
    internal abstract class SympholightDmxInterface : ITorverexDmxRdmInterface
    {
        /// <summary>
        /// Saves the RDM manager.
        /// </summary>
        protected readonly SympholightRdmManager RdmManager;

        /// <summary>
        /// Indicates if every single port of this <see cref="SympholightDmxInterface"/>
        /// is an Epix port or not.
        /// </summary>
        private readonly bool[] _isEpixPort;

        /// <summary>
        /// Holds all devices connected to the output ports.
        /// </summary>
        private readonly ConcurrentDictionary<
                             RdmIdentifier,
                             RdmDeviceInfo>[]
            _connectedRdmDevices;

        /// <summary>
        /// Indicates if the <see cref="Dispose"/> was called already.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// The live interface of this DMX interface.
        /// </summary>
        private readonly ILiveDevice _liveInterface;

        /// <summary>
        /// Holds only the definition of the interface.
        /// </summary>
        private readonly ISystemDevice _torverexDmxInterface;

        /// <summary>
        /// Holds the number of hardware outputs.
        /// </summary>
        private readonly int _numPorts;

        /// <summary>
        /// Holds the events of this <see cref="SympholightDmxInterface"/>
        /// </summary>
        /// <remarks>This need to be handled via <see cref="Interlocked.CompareExchange{T}(ref T,T,T)"/>.</remarks>
        private EventHandler<ConnectedRdmDevicesChangedEventArgs> _connectedRdmDevicesChanged;

        /// <summary>
        /// Holds the events of this <see cref="SympholightDmxInterface"/>
        /// </summary>
        /// <remarks>This need to be handled via <see cref="Interlocked.CompareExchange{T}(ref T,T,T)"/>.</remarks>
        private EventHandler<DmxDataReceivedEventArgs> _dmxDataReceived;

        /// <summary>
        /// Holds the events of this <see cref="SympholightDmxInterface"/>
        /// </summary>
        /// <remarks>This need to be handled via <see cref="Interlocked.CompareExchange{T}(ref T,T,T)"/>.</remarks>
        private EventHandler<IDatagram> _rdmDatagramReceived;

        /// <summary>
        /// Holds the events of this <see cref="SympholightDmxInterface"/>
        /// </summary>
        /// <remarks>This need to be handled via <see cref="Interlocked.CompareExchange{T}(ref T,T,T)"/>.</remarks>
        private EventHandler<DmxOfflineDataPreparedEventArgs> _dmxOfflineDataPrepared;

        /// <summary>
        /// Initializes a new instance of the <see cref="SympholightDmxInterface"/> class.
        /// </summary>
        /// <param name="torverexDmxInterface">
        /// Holds the underlying interface structure.
        /// </param>
        /// <param name="liveInterface">
        /// The live interface of the DMX interface.
        /// </param>
        /// <param name="rdmManager">
        /// The RDM manager.
        /// </param>
        protected SympholightDmxInterface(
            ISystemDevice torverexDmxInterface,
            ILiveDevice liveInterface,
            SympholightRdmManager rdmManager)
        {
            this._torverexDmxInterface = torverexDmxInterface;
            this._liveInterface = liveInterface;
            this.RdmManager = rdmManager;
            var dmxOutputs = SystemModelDmxExtensionMethods.FindDmxOutputs(torverexDmxInterface).ToArray();

            this._numPorts = dmxOutputs.Length;
            // Each port gets its own dictionary, so the devices of one port can be added or
            // removed without touching the others. The array length always equals NumPorts, and
            // the handlers below rely on it for their range checks.
            this._connectedRdmDevices = new ConcurrentDictionary<RdmIdentifier, RdmDeviceInfo>[this.NumPorts];

            for (var i = 0; i < this.NumPorts; i++)
            {
                this._connectedRdmDevices[i] = new ConcurrentDictionary<RdmIdentifier, RdmDeviceInfo>();
            }

            // Every flag starts as false. A port is marked as Epix only when its bus interface
            // carries the Epix output mode.
            this._isEpixPort = new bool[this.NumPorts];

            // The position of an output in dmxOutputs is not used here. Each output writes the
            // flag at its own DMX output index, and an index outside the array is ignored.
            foreach (var dmxOutput in dmxOutputs)
            {
                this.UpdatePortTypeFromBusInterface(dmxOutput);
            }

            // These subscriptions keep this instance reachable from the manager until Dispose
            // removes them. Handlers for other controllers are filtered out by comparing against
            // Device.ID.
            rdmManager.RdmDeviceDiscoveryEvent += this.RdmManager_DiscoveryEvent;
            rdmManager.RdmDeviceLost += this.RdmManager_RdmDeviceLost;
            rdmManager.RdmRootDeviceRediscovered += this.RdmManager_OnRdmRootDeviceRediscovered;
            rdmManager.RdmDisabled += this.RdmManager_OnRdmDisabled;
        }

        /// <summary>
        /// Gets the unique id, which can be used for data preparation if multiple fixtures are updated within a big update loop.
        /// </summary>
        public abstract RdmUniqueId UniqueId { get; }

        /// <summary>
        /// Gets the live interface of this DMX interface.
        /// </summary>
        public ILiveDevice LiveInterface => this._liveInterface;

        /// <summary>
        /// Gets the DMX interface of this Torverex interface.
        /// </summary>
        public ISystemDevice Device => this._torverexDmxInterface;

        /// <summary>
        /// Gets the number of hardware ports if this <see cref="SympholightDmxInterface"/>.
        /// </summary>
        public int NumPorts => this._numPorts;

        /// <summary>
        /// Adds or removes an event handler for the <see cref="IDmxRdmInterface.ConnectedRdmDevicesChanged"/> event.
        /// </summary>
        public event EventHandler<ConnectedRdmDevicesChangedEventArgs> ConnectedRdmDevicesChanged
        {
            add
            {
                // This is a lock-free add. Delegates are immutable, so expectedValue + value
                // builds a new list, and CompareExchange stores it only if the field still holds
                // expectedValue. If another thread changed the field in between, the loop retries
                // with the value it saw, so no subscription is lost.
                EventHandler<ConnectedRdmDevicesChangedEventArgs> exchangedValue = this._connectedRdmDevicesChanged;
                EventHandler<ConnectedRdmDevicesChangedEventArgs> expectedValue;

                do
                {
                    expectedValue = exchangedValue;
                    exchangedValue
                        = Interlocked.CompareExchange(ref this._connectedRdmDevicesChanged, expectedValue + value, expectedValue);
                }
                while (!ReferenceEquals(exchangedValue, expectedValue));
            }

            remove
            {
                // This is a lock-free remove, the same loop with delegate subtraction. Removing a
                // handler that is not subscribed leaves the list unchanged. Removing the last
                // handler sets the field to null, which the raise methods check for.
                EventHandler<ConnectedRdmDevicesChangedEventArgs> exchangedValue = this._connectedRdmDevicesChanged;
                EventHandler<ConnectedRdmDevicesChangedEventArgs> expectedValue;

                do
                {
                    expectedValue = exchangedValue;
                    exchangedValue
                        = Interlocked.CompareExchange(ref this._connectedRdmDevicesChanged, expectedValue - value, expectedValue);
                }
                while (!ReferenceEquals(exchangedValue, expectedValue));
            }
        }

        /// <summary>
        /// Adds or removes an event handler for the <see cref="IDmxRdmInterface.DmxDataReceived"/> event.
        /// </summary>
        public event EventHandler<DmxDataReceivedEventArgs> DmxDataReceived
        {
            add
            {
                EventHandler<DmxDataReceivedEventArgs> exchangedValue = this._dmxDataReceived;
                EventHandler<DmxDataReceivedEventArgs> expectedValue;

                do
                {
                    expectedValue = exchangedValue;
                    exchangedValue
                        = Interlocked.CompareExchange(ref this._dmxDataReceived, expectedValue + value, expectedValue);
                }
                while (!ReferenceEquals(exchangedValue, expectedValue));
            }

            remove
            {
                EventHandler<DmxDataReceivedEventArgs> exchangedValue = this._dmxDataReceived;
                EventHandler<DmxDataReceivedEventArgs> expectedValue;

                do
                {
                    expectedValue = exchangedValue;
                    exchangedValue
                        = Interlocked.CompareExchange(ref this._dmxDataReceived, expectedValue - value, expectedValue);
                }
                while (!ReferenceEquals(exchangedValue, expectedValue));
            }
        }

        /// <summary>
        /// Adds or removes an event handler for the <see cref="IDmxRdmInterface.RdmDatagramReceived"/> event.
        /// </summary>
        /// <remarks>
        /// Handled via <see cref="Interlocked.CompareExchange{T}(ref T,T,T)"/> only.
        /// </remarks>
        public event EventHandler<IDatagram> RdmDatagramReceived
        {
            add
            {
                EventHandler<IDatagram> exchangedValue = this._rdmDatagramReceived;
                EventHandler<IDatagram> expectedValue;

                do
                {
                    expectedValue = exchangedValue;
                    exchangedValue
                        = Interlocked.CompareExchange(ref this._rdmDatagramReceived, expectedValue + value, expectedValue);
                }
                while (!ReferenceEquals(exchangedValue, expectedValue));
            }

            remove
            {
                EventHandler<IDatagram> exchangedValue = this._rdmDatagramReceived;
                EventHandler<IDatagram> expectedValue;

                do
                {
                    expectedValue = exchangedValue;
                    exchangedValue
                        = Interlocked.CompareExchange(ref this._rdmDatagramReceived, expectedValue - value, expectedValue);
                }
                while (!ReferenceEquals(exchangedValue, expectedValue));
            }
        }

        /// <summary>
        /// Adds or removes an event handler for the <see cref="IDmxRdmInterface.DmxOfflineDataPrepared"/> event.
        /// </summary>
        public event EventHandler<DmxOfflineDataPreparedEventArgs> DmxOfflineDataPrepared
        {
            add
            {
                EventHandler<DmxOfflineDataPreparedEventArgs> exchangedValue = this._dmxOfflineDataPrepared;
                EventHandler<DmxOfflineDataPreparedEventArgs> expectedValue;

                do
                {
                    expectedValue = exchangedValue;
                    exchangedValue
                        = Interlocked.CompareExchange(ref this._dmxOfflineDataPrepared, expectedValue + value, expectedValue);
                }
                while (!ReferenceEquals(exchangedValue, expectedValue));
            }

            remove
            {
                EventHandler<DmxOfflineDataPreparedEventArgs> exchangedValue = this._dmxOfflineDataPrepared;
                EventHandler<DmxOfflineDataPreparedEventArgs> expectedValue;

                do
                {
                    expectedValue = exchangedValue;
                    exchangedValue
                        = Interlocked.CompareExchange(ref this._dmxOfflineDataPrepared, expectedValue - value, expectedValue);
                }
                while (!ReferenceEquals(exchangedValue, expectedValue));
            }
        }

        /// <inheritdoc />
        public ReadOnlyCollection<RdmDeviceInfo> GetConnectedDevices(int portId)
        {
            // The result is a copy of the values, so callers can enumerate it while discovery
            // changes the dictionary. A port index outside the range gives an empty list instead
            // of throwing.
            return portId >= 0 && portId < this._connectedRdmDevices.Length
                       ? this._connectedRdmDevices[portId].Values.ToList().AsReadOnly()
                       : new List<RdmDeviceInfo>()
                           .AsReadOnly();
        }

        /// <summary>
        /// Gets a value indicating if the given port is an Epix port or not.
        /// </summary>
        /// <param name="portIndex">
        /// The index of the port.
        /// </param>
        /// <returns>
        /// True if the port exists and is an Epix port, otherwise false.
        /// </returns>
        public bool IsEpixPort(int portIndex)
        {
            // A port index outside the range returns false, the same as a port that is not Epix.
            return portIndex >= 0 && portIndex < this._isEpixPort.Length && this._isEpixPort[portIndex];
        }

        /// <summary>
        /// Called if an element was modified via the attribute trough listening.
        /// Values of that attribute/element should be changed afterwards.
        /// </summary>
        public abstract void UpdateFromBusInterface(IAttributeAccessorBase attribute);

        /// <summary>
        /// Updates the stored port type (Epix or not) from the given bus interface.
        /// </summary>
        public void UpdatePortTypeFromBusInterface(IBusInterface port)
        {
            if (port != null)
            {
                // The flag index comes from the port itself, not from the order in which ports
                // were passed in, so the flag stays aligned with the dictionary of the same port.
                var index = port.GetDmxOutputIndex();
                if (index >= 0 && index < this._isEpixPort.Length)
                {
                    // The flag is false both when the attribute is missing and when it holds any
                    // mode other than Epix. This means a later call can clear a flag that was set
                    // earlier.
                    this._isEpixPort[index] = port.TryGetAttributeValue(
                                                  DmxMasterBusInterface.AttributeEpix,
                                                  out var dmxOutputMode)
                                              && dmxOutputMode == DmxOutputMode.Epix;
                }
            }
        }

        /// <summary>
        /// Sets the default dmx data.
        /// </summary>
        /// <param name="dmxData">
        /// The dmx data in a byte array.
        /// The first level is the number of hardware ports.
        /// The second level is the device type specific amount of channels.
        /// </param>
        public abstract void SetDefaultDmxData(byte[][] dmxData);

        /// <summary>
        /// Schedules the update of the dmx data.
        /// </summary>
        public abstract bool ScheduleUpdate(
            byte[][] dmxData,
            byte[] startBytes,
            long outputTime,
            uint frameId,
            int[] portMapping);

        /// <summary>
        /// Applies the given setup to this interface.
        /// </summary>
        /// <param name="setup">
        /// The setup to apply.
        /// </param>
        public abstract void Initialize(DmxInterfaceSetup setup);

        /// <summary>
        /// Finalizes the updates made to the dmx interface.
        /// </summary>
        /// <param name="outputTime">
        /// The time when the outputs should be set.
        /// </param>
        /// <param name="frameId">
        /// The id of the frame to synchronize the physical update on multiple dmx interfaces.
        /// </param>
        public virtual void FinalizeUpdates(long outputTime, uint frameId)
        {
        }

        /// <summary>
        /// Disposes all resources of this <see cref="SympholightDmxInterface"/>.
        /// </summary>
        public void Dispose()
        {
            // The flag is set before Cleanup runs, so a second Dispose call, including one made
            // from inside Cleanup, does nothing. The manager handlers stay attached until Cleanup
            // has returned.
            if (!this._isDisposed)
            {
                this._isDisposed = true;
                this.Cleanup();

                this.RdmManager.RdmDeviceDiscoveryEvent -= this.RdmManager_DiscoveryEvent;
                this.RdmManager.RdmDeviceLost -= this.RdmManager_RdmDeviceLost;
                this.RdmManager.RdmRootDeviceRediscovered -= this.RdmManager_OnRdmRootDeviceRediscovered;
                this.RdmManager.RdmDisabled -= this.RdmManager_OnRdmDisabled;
            }
        }

        /// <summary>
        /// Takes a screenshot for the given index.
        /// </summary>
        public virtual void TakeScreenshot(int index)
        {
        }

        /// <summary>
        /// Raises the <see cref="IDmxRdmInterface.DmxDataReceived"/> event
        /// </summary>
        /// <param name="e">
        /// The event arguments
        /// </param>
        /// <exception cref="Exception">
        /// A delegate callback throws an exception.
        /// </exception>
        protected virtual void OnDmxDataReceived(DmxDataReceivedEventArgs e)
        {
            // The null-conditional operator reads the field once, so a handler removed on another
            // thread during the call does not cause a null dereference. Exceptions thrown by a
            // handler reach the caller.
            this._dmxDataReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="IDmxRdmInterface.ConnectedRdmDevicesChanged"/> event
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event arguments
        /// </param>
        /// <exception cref="Exception">
        /// A delegate callback throws an exception.
        /// </exception>
        protected virtual void OnConnectedRdmDevicesChanged(object sender, ConnectedRdmDevicesChangedEventArgs e)
        {
            // The sender is passed through, so the RDM handlers below report this instance as the
            // source.
            this._connectedRdmDevicesChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the <see cref="IDmxRdmInterface.RdmDatagramReceived"/> event
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        /// <exception cref="Exception">
        /// A delegate callback throws an exception.
        /// </exception>
        protected virtual void OnRdmDatagramReceived(IDatagram e)
        {
            this._rdmDatagramReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="IDmxRdmInterface.DmxOfflineDataPrepared"/> event
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event arguments
        /// </param>
        /// <exception cref="Exception">
        /// A delegate callback throws an exception.
        /// </exception>
        protected virtual void OnDmxOfflineDataPrepared(object sender, DmxOfflineDataPreparedEventArgs e)
        {
            this._dmxOfflineDataPrepared?.Invoke(sender, e);
        }

        /// <summary>
        /// Releases all held resources within this device interface.
        /// </summary>
        protected abstract void Cleanup();

        /// <summary>
        /// Event is called when an RDM disabled.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The arguments of the event</param>
        private void RdmManager_OnRdmDisabled(object sender, ValueEventArgs<RdmModelElementId> e)
        {
            // Only notifications for this controller are handled. For the whole controller, every
            // port is cleared, and unlike device loss, no ConnectedRdmDevicesChanged event is
            // raised.
            if (e.Value.ControllerGuid == this.Device.ID)
            {
                if (e.Value.TargetModelElement == RdmModelElementTarget.RdmController)
                {
                    for (var i = 0; i < this._connectedRdmDevices.Length; i++)
                    {
                        this._connectedRdmDevices[i].Clear();
                    }

                    return;
                }

                if (e.Value.TargetModelElement == RdmModelElementTarget.RdmPort)
                {
                    if (e.Value.PortId.HasValue)
                    {
                        // For a single port, only that port's devices are cleared. An index at or
                        // above the port count is ignored.
                        var portIndex = e.Value.PortId.Value;
                        if (portIndex < this._connectedRdmDevices.Length)
                        {
                            this._connectedRdmDevices[portIndex].Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event is called when a RDM device got rediscovered and it already present in the runtime model.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void RdmManager_OnRdmRootDeviceRediscovered(object sender, RdmRootDeviceRediscoveredEventArgs e)
        {
            // TryAdd makes the event fire only when the device was not already recorded on that
            // port. A repeated rediscovery of the same identifier raises nothing, and identifiers
            // with an empty unique id are never stored.
            if (e.ControllerGuid == this.Device.ID
                && e.PortId < this._connectedRdmDevices.Length
                && e.Identifier.RdmUniqueId != RdmUniqueId.Empty
                && this._connectedRdmDevices[e.PortId].TryAdd(
                    e.Identifier,
                    new RdmDeviceInfo(e.Identifier)))
            {
                // The port id is cast to int because the event args take an int, while the
                // rediscovery args carry a numeric port id that is compared against the array
                // length.
                this.OnConnectedRdmDevicesChanged(
                    this,
                    new ConnectedRdmDevicesChangedEventArgs((int)e.PortId, e.Identifier));
            }
        }

        /// <summary>
        /// Event is called when a device was lost
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void RdmManager_RdmDeviceLost(object sender, RdmDeviceLostEventArgs e)
        {
            // If the port or its controller is null, the comparison is false and the notification
            // is ignored.
            if (e.Port?.RdmControllerDevice?.Guid == this.Device.ID)
            {
                var portId = e.Port.PortId;
                // The event fires only if the device was actually recorded on that port. Losing an
                // unknown identifier raises nothing.
                if (portId < this._numPorts
                    && this._connectedRdmDevices[portId].TryRemove(e.Identifier, out _))
                {
                    this.OnConnectedRdmDevicesChanged(
                        this,
                        new ConnectedRdmDevicesChangedEventArgs((int)portId, e.Identifier));
                }
            }
        }

        /// <summary>
        /// Event is called when a device was discovered.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void RdmManager_DiscoveryEvent(object sender, RdmDeviceDiscoveryEventArgs e)
        {
            if (e.Port?.RdmControllerDevice?.Guid == this.Device.ID)
            {
                // Only DiscoveryStarted records the device in the per-port dictionary. Every other
                // event type just raises ConnectedRdmDevicesChanged for the element, without
                // adding it or removing it.
                if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted)
                {
                    this.RdmManager_OnDiscoveryStarted(e.Element, e.Port.PortId);
                }
                else
                {
                    var rdmDeviceIdentifier = e.Element.Id.ToFixtureIdentifier();
                    if (rdmDeviceIdentifier.HasValue)
                    {
                        this.OnConnectedRdmDevicesChanged(
                            this,
                            new ConnectedRdmDevicesChangedEventArgs((int)e.Port.PortId, rdmDeviceIdentifier.Value));
                    }
                }

                // This runs for every event type of this controller, so IsCurrentlyDiscovered is
                // true only after a DiscoveryStarted event and false after any other event.
                e.Element.IsCurrentlyDiscovered = e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted;
            }
        }

        /// <summary>
        /// Called when the discovery was started.
        /// </summary>
        /// <param name="element">
        /// The affected element.
        /// </param>
        /// <param name="networkInterfaceIndex">
        /// The index of the port the element was discovered on.
        /// </param>
        private void RdmManager_OnDiscoveryStarted(RdmTopologyElement element, byte networkInterfaceIndex)
        {
            // check if index is valid
            if (networkInterfaceIndex < this.NumPorts)
            {
                // Elements that are not devices, or that have no fixture identifier, are neither
                // added to the model nor recorded for the port.
                var id = element.Id;

                // if it's a device
                if (id.IsDevice())
                {
                    var rdmDeviceIdentifier = id.ToFixtureIdentifier();
                    if (rdmDeviceIdentifier.HasValue)
                    {
                        try
                        {
                            // The element is added to the runtime model before the root element is
                            // attached. If AddTopologyElement throws an ArgumentException, the
                            // catch below skips the rest, so the device is not recorded on the
                            // port.
                            this.RdmManager.ModelManager.RunTimeModel.AddTopologyElement(element);

                            // The root element holds a single string attribute with the formatted
                            // unique id.
                            var rdmElement = new RdmElement(
                                DateTime.Now,
                                Resources.DshRDMElementName_Root,
                                RdmParameterPriority.Once,
                                this.RdmManager.ModelManager.RunTimeModel,
                                element);

                            // The id is formatted as the hex manufacturer id padded to 4 digits
                            // and the hex device id padded to 8 digits. For example, manufacturer
                            // 0x12 and device 0x345 give "0x0012:0x00000345".
                            rdmElement.AddAttribute(
                                new RdmStringAttribute(
                                    Resources.DshRDMElementName_Root,
                                    this.RdmManager.ModelManager.RunTimeModel,
                                    rdmElement,
                                    $"0x{element.Id.ManufacturerId.ToString("X").PadLeft(4, '0')}:0x{element.Id.DeviceId.ToString("X").PadLeft(8, '0')}",
                                    DateTime.Now,
                                    false,
                                    null));

                            element.AddElement(rdmElement);

                            // Mandatory attributes are requested only while the device info label
                            // is still missing, so a device that is already described triggers no
                            // new requests.
                            if (element.GetAttribute(Torverex.Devices.Rdm.Resources.RDM_MODEL_ElementName_DeviceInfo, Torverex.Devices.Rdm.Resources.RDM_MODEL_AttributeName_Label) == null)
                            {
                                RdmModelHelper.RequestMandatoryAttributeForElement(
                                    id,
                                    this.RdmManager.ModelManager.RunTimeModel,
                                    false);
                            }

                            var fixtureInfo = new RdmDeviceInfo(rdmDeviceIdentifier.Value);
                            // The indexer overwrites any entry for the same identifier, so
                            // rediscovering a device on the same port keeps one entry and raises
                            // no event here.
                            this._connectedRdmDevices[networkInterfaceIndex][fixtureInfo.Identifier] = fixtureInfo;
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }
        }
    }
}
