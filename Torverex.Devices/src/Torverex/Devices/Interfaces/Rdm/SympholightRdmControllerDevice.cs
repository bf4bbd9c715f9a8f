/*
 * RDM controller bound to one DMX/RDM interface. It forwards outgoing requests to that interface
 * and hands each incoming datagram to the port whose number it carries. It also keeps the
 * controller's "Name" attribute in the RDM runtime model in step with both the system device's
 * name and the live interface's name. The constructor subscribes three handlers and OnDispose
 * removes them once.
 */
using System;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using log4net;
using Torverex.Contracts.Internal.Rdm.Enum;

namespace Torverex.Devices.Interfaces.Rdm
{
    /// <inheritdoc />
    internal sealed class SympholightRdmControllerDevice : RdmControllerDevice
    {
        /// <summary>
        /// Makes OnDispose run its unsubscribing only on the first call.
        /// </summary>
        private bool _isDisposed;
        private readonly ILog _log = LogManager.GetLogger("Log", "RDM");
        internal TorverexDmxRdmInterface DmxInterface { get; }

        internal SympholightRdmControllerDevice(RdmManager rdmManager, TorverexDmxRdmInterface @interface, Guid guid) : base(guid, rdmManager)
        {
            // With a null interface no handlers are subscribed and DmxInterface stays null.
            if (@interface != null)
            {
                // subscribe to datagram received events.
                DmxInterface = @interface;
                DmxInterface.RdmDataReceived += OnRdmDataReceived;
                // This observes name changes of the system device.
                DmxInterface.Device.Model.AttributeChanged += OnSystemModelAttributeChanged;
                DmxInterface.LiveInterface.DeviceNameChanged += OnDmxInterfaceControllerNameChanged;
            }
        }
        /// <inheritdoc />
        protected override void OnDispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                if (DmxInterface != null)
                {
                    DmxInterface.RdmDataReceived -= OnRdmDataReceived;
                    DmxInterface.Device.Model.AttributeChanged -= OnSystemModelAttributeChanged;
                    DmxInterface.LiveInterface.DeviceNameChanged -= OnDmxInterfaceControllerNameChanged;
                }
            }
        }

        /// <inheritdoc/>
        public override void SendRdmRequest(RdmRequest request)
        {
            // A null request is logged before the exception is thrown.
            if (request != null)
            {
                DmxInterface.SendRdmRequest(request);
            }
            else
            {
                _log.Error($"The RdmRequest to be sent was null.");
                throw new ArgumentNullException(nameof(request), $"The RdmRequest to be sent was null.");
            }
        }

        private void OnRdmDataReceived(object sender, IDatagram datagram)
        {
            // Null datagrams and datagrams for port numbers the controller does not know are
            // dropped.
            if(datagram != null && TryGetPort(datagram.Port, out var port))
            {
                port.RdmMessageReceived(datagram);
            }
        }

        // synchronize live device controller model name with system model name
        private void OnSystemModelAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Only changes to the name attribute of this interface's own system device are
            // handled; events from other devices on the shared model are ignored.
            if (e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor && e.Attribute.Owner == DmxInterface.Device)
            {
                // device name overrides system model name
                var deviceName = DmxInterface.LiveInterface.Owner.GetManagedInterface(DmxInterface.LiveInterface)?.DisplayName ?? ((StringAttribute)e.Attribute).Value;
                // deviceName is the managed interface's display name when one exists, and the new
                // system name otherwise.
                ChangeControllerName(deviceName);
            }
        }
        // synchronize live device controller model name with managed name
        private void OnDmxInterfaceControllerNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            ChangeControllerName(e.NewValue);
        }

        private void ChangeControllerName(string name)
        {
            // Null or empty names never reach the model.
            if (!string.IsNullOrEmpty(name))
            {
                // find controller model element
                IRdmRunTimeModel model = RdmManager?.RdmModelManager?.RunTimeModel;
                if (model != null)
                {
                    RdmModelElementId id = new RdmModelElementId(DmxInterface.Device.ID, Torverex.Contracts.Internal.Rdm.Enum.RdmModelElementTarget.Controller);
                    // The controller element is looked up by the interface's device ID with the
                    // Controller target; a missing element or a non-string attribute leaves the
                    // model untouched.
                    var rdmStringAttribute = model.GetTopologyElement(id)?.GetAttribute("Name", "Name") as RdmStringAttribute;
                    if (rdmStringAttribute != null)
                    {
                        // Equal names skip the assignment, so repeated notifications do not
                        // rewrite the attribute.
                        if (rdmStringAttribute.Value != name)
                        {
                            rdmStringAttribute.Value = name;
                        }
                    }
                }
            }
        }
    }
}
