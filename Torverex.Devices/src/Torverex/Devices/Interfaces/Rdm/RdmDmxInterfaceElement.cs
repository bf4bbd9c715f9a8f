/*
 * Binds one DMX interface to the RDM topology model. Outgoing datagrams are forwarded to the
 * interface, and incoming ones are handed on by port number. Name changes from the device model
 * and from the live interface both go through _SetDeviceName into the device's topology element.
 * The constructor subscribes three handlers when an interface is given, and OnDispose detaches the
 * same three handlers once.
 */
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using log4net;
using System;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using A;

namespace Torverex.Devices.Interfaces.Rdm
{
    internal sealed class RdmDmxInterfaceElement : MTY
    {
        /// <summary>
        /// Set on the first OnDispose call so the three handlers are detached at most once.
        /// </summary>
        private bool isDisposed;
        private readonly ZIY dmxInterface;
        private readonly ILog log = LogManager.GetLogger(LFD.K(5051), LFD.K(5058));

        internal RdmDmxInterfaceElement(ZTY rdmMan, ZIY dmxIface, Guid lightConfigIfaceId) : base(lightConfigIfaceId, rdmMan)
        {
            // Without an interface nothing is subscribed and DmxInterface stays null; OnDispose
            // checks for that case before unsubscribing.
            if (dmxIface != null)
            {
                this.dmxInterface = dmxIface;
                this.DmxInterface.DataReceived += _DmxInterface_DataReceived;
                this.DmxInterface.Device.Model.AttributeChanged += _DmxMasterBusInterface_AttributeChanged;
                this.DmxInterface.LiveInterface.DeviceNameChanged += _LiveInterface_DeviceNameChanged;
            }
        }

        protected override void OnDispose()
        {
            if (!this.isDisposed)
            {
                this.isDisposed = true;
                if (this.DmxInterface != null)
                {
                    this.DmxInterface.DataReceived -= this._DmxInterface_DataReceived;
                    this.DmxInterface.Device.Model.AttributeChanged -= this._DmxMasterBusInterface_AttributeChanged;
                    this.DmxInterface.LiveInterface.DeviceNameChanged -= this._LiveInterface_DeviceNameChanged;
                }
            }
        }

        internal ZIY DmxInterface
        {
            get
            {
                return this.dmxInterface;
            }
        }

        /// <summary>
        /// A non-null datagram is passed to the wrapped interface's S; a null one is logged and
        /// rejected with ArgumentNullException, whose parameter name and message come from LFD.K.
        /// </summary>
        public override void K(XEY slDatagram)
        {
            if (slDatagram != null)
            {
                this.DmxInterface.S(slDatagram);
            }
            else
            {
                this.log.Error(LFD.K(42163));
                throw new ArgumentNullException(LFD.K(42234), LFD.K(42163));
            }
        }

        /// <summary>
        /// Handles DMX Data Received event from
        /// DMX TX Port interface.
        /// </summary>
        private void _DmxInterface_DataReceived(object sender, IDatagram e)
        {
            NTY actualDevice;
            // The datagram's port, cast to int, is passed to M; only when M returns true is the
            // NTY it yields given the datagram through D. A null datagram is ignored.
            if (e != null && this.M((int)e.Port, out actualDevice))
            {
                actualDevice.D(e);
            }
        }

        private void _DmxMasterBusInterface_AttributeChanged(object sender, Torverex.Devices.Contracts.Internal.Configuration.EventArgs.AttributeEventArgs e)
        {
            // We are interested in the live interface NAME attribute (not the configuration bus interface universe),
            // so we need to check if we are already registered
            if (e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor && e.Attribute.Owner == this.DmxInterface.Device)
            {
                // The managed device's DisplayName is preferred; if the owner returns no
                // IManagedDevice or the DisplayName is null, the attribute's own string value is
                // used.
                string name = (this.DmxInterface.LiveInterface.Owner.GetManagedInterface(this.DmxInterface.LiveInterface) as IManagedDevice)?.DisplayName ?? ((StringAttributeAccessor)e.Attribute).Value;
                this._SetDeviceName(name);
            }
        }

        private void _LiveInterface_DeviceNameChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<string> e)
        {
            this._SetDeviceName(e.NewValue);
        }

        private void _SetDeviceName(string name)
        {
            // Null or empty names are ignored, so this path never blanks the topology name
            // attribute.
            if (!String.IsNullOrEmpty(name))
            {
                // Null-conditional access turns a missing manager, model manager or runtime model
                // into a silent no-op.
                IRdmRunTimeModel runTimeModel = this.RdmManager?.RdmModelManager?.RunTimeModel;
                if (runTimeModel != null)
                {
                    // The device-level element is keyed by the device ID with the Topology target;
                    // its name attribute is fetched with the same LFD.K key as group and name.
                    var deviceId = new RdmModelElementId(this.DmxInterface.Device.ID, RdmModelElementTarget.Topology);
                    RdmTopologyElement model = runTimeModel.GetTopologyElement(deviceId);
                    var nameAttribute = model?.GetAttribute(LFD.K(9636), LFD.K(9636)) as RdmStringAttribute;
                    // Assigns only when the value differs, so a repeated identical name leaves the
                    // attribute untouched.
                    if (nameAttribute != null && nameAttribute.Value != name)
                    {
                        nameAttribute.Value = name;
                    }
                }
            }
        }
    }
}
