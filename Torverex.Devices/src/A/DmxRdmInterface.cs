/*
 * Wraps a DMX interface object of type YMA and keeps the RDM controller name in the runtime model
 * in step with the wrapped device's display name. The constructor subscribes to three events on
 * the supplied interface, and Dispose detaches the same three handlers once, guarded by a flag,
 * before calling the base H(). Data arriving through BC is passed to the entry that E resolves for
 * it, and device information is forwarded to the wrapped interface. Both rename paths, a name
 * attribute change on the device model and a device-name change on the live interface, end in
 * UpdateControllerName.
 */
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Contracts.Internal.EventArgs;
namespace A {
    using Torverex.Base.Utils;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.DeviceManagement;
    using Torverex.Devices.Interfaces.Dmx;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Model.AttributeDefinitions;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using log4net;
    using System;
    using System.Reflection;

    internal sealed class DmxRdmInterface : WYA
    {
        private bool _disposed;

        private readonly YMA _dmxInterface;

        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal DmxRdmInterface(LYA owner, YMA dmxInterface, Guid id)
            : base(id, owner)
        {
            // A null interface leaves _dmxInterface null and subscribes nothing; Dispose checks
            // for this before unsubscribing.
            if (dmxInterface != null)
            {
                _dmxInterface = dmxInterface;
                dmxInterface.BC += OnDataReceived;
                dmxInterface.Device.Model.AttributeChanged += OnAttributeChanged;
                dmxInterface.LiveInterface.DeviceNameChanged += OnDeviceNameChanged;
            }
        }

        public override void Dispose()
        {
            if (!_disposed)
            {
                // Setting the flag before anything else makes a second Dispose call do nothing, so
                // the handlers are not removed twice and H() runs once.
                _disposed = true;
                if (DmxInterface != null)
                {
                    DmxInterface.BC -= OnDataReceived;
                    DmxInterface.Device.Model.AttributeChanged -= OnAttributeChanged;
                    DmxInterface.LiveInterface.DeviceNameChanged -= OnDeviceNameChanged;
                }

                H();
            }
        }

        internal YMA DmxInterface
        {
            get
            {
                return _dmxInterface;
            }
        }

        /// <summary>
        /// Non-null device information is forwarded to the wrapped interface's F; a null argument
        /// is logged and then raised as ArgumentNullException.
        /// </summary>
        public override void H(OXA deviceInformation)
        {
            if (deviceInformation != null)
            {
                DmxInterface.F(deviceInformation);
                return;
            }

            _log.Error(KAE.H(37548));
            throw new ArgumentNullException(KAE.H(37619), KAE.H(37548));
        }

        private void OnDataReceived(object sender, CKA e)
        {
            // Data is passed on only when E returns true for e.E and yields an entry; any other
            // event is dropped without notice.
            if (e != null && E(e.E, out var entry))
            {
                entry.H.H(e);
            }
        }

        private void OnAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Reacts only when the changed attribute is the name attribute and its owner is the
            // wrapped device itself, not another device on the same model.
            if (e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor && e.Attribute.Owner == DmxInterface.Device)
            {
                // The managed interface's DisplayName wins; the raw attribute value, read through
                // the WHE cast, is used only when no managed interface or display name is found.
                string displayName = DmxInterface.LiveInterface.Owner.GetManagedInterface(DmxInterface.LiveInterface)?.DisplayName ?? ((WHE)e.Attribute).Value;
                UpdateControllerName(displayName);
            }
        }

        private void OnDeviceNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            UpdateControllerName(e.NewValue);
        }

        private void UpdateControllerName(string displayName)
        {
            // Null or empty names are ignored, so the controller name in the model is never
            // cleared from here.
            if (!string.IsNullOrEmpty(displayName))
            {
                IRdmRunTimeModel runTimeModel = RdmManager?.RdmModelManager?.RunTimeModel;
                // The controller attribute is written only when the runtime model exists, the
                // element carries that attribute as an RdmStringAttribute, and its value differs,
                // so an unchanged name causes no write.
                if (runTimeModel != null && runTimeModel.GetTopologyElement(new RdmModelElementId(DmxInterface.Device.ID, RdmModelElementTarget.Controller))?.GetAttribute(KAE.H(13078), KAE.H(13078)) is RdmStringAttribute rdmStringAttribute && rdmStringAttribute.Value != displayName)
                {
                    rdmStringAttribute.Value = displayName;
                }
            }
        }
    }
}
