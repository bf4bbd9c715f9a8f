/*
 * Builds a text configuration file for an analog-input device from its name, IP settings and
 * per-bus-interface threshold values, and uploads it over the device connection. The constructor
 * collects the matching bus interfaces, subscribes to transfer-state and model attribute events,
 * and runs a first save at once. A save uploads only when some interface value differs from its
 * initial value, unless forced. Attribute changes on a tracked interface force a new upload. The
 * outcome of the latest upload, or an immediate success when no upload is needed, is reported
 * through SaveFinished.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Configuration;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.AnalogIo.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;

namespace A
{
    /// <summary>
    /// Holds event subscriptions on the connection and the device model until Dispose removes them,
    /// so it keeps re-saving on attribute changes for as long as it lives.
    /// </summary>
    internal sealed class AnalogInputConfigurationSaver : ISymplConfigurationAdapter, IDisposable
    {
        /// <summary>
        /// Raised with true when a save needed no upload or the current upload completed, and with
        /// false when that upload failed.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        /// <summary>
        /// Throws for any null argument or for a device whose type is not SymplInput, before any
        /// state is stored or any event is hooked.
        /// </summary>
        public AnalogInputConfigurationSaver(LiveENet2InterfaceSympl connection, SystemDevice enet, ENet2DeviceConfigurationSympl enetConfig)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(KAE.H(59270));
            }
            if (enet == null)
            {
                throw new ArgumentNullException(KAE.H(35924));
            }
            if (enetConfig == null)
            {
                throw new ArgumentNullException(KAE.H(59291));
            }
            if (enet.Type != SymplNodeTypes.SymplInput)
            {
                throw new ArgumentException(KAE.H(61312), KAE.H(35924));
            }
            // Copies the analog-input interfaces once; interfaces added to the device later are
            // neither written to the file nor watched for changes.
            this.busInterfaces = new List<BusInterface>();
            for (int i = 0; i < enet.BusInterfaces.Count; i++)
            {
                if (enet.BusInterfaces[i].Descriptor.Type == AnalogInputBusInterface.Type)
                {
                    this.busInterfaces.Add((BusInterface)enet.BusInterfaces[i]);
                }
            }
            this.connection = connection;
            this.device = enet;
            this.configuration = enetConfig;
            // Both handlers are attached before the first save, so state changes of the upload
            // started just below are not missed.
            this.connection.FileTransferStateChanged += this.OnFileTransferStateChanged;
            enet.Model.AttributeChanged += this.OnAttributeChanged;
            this.StartSaveConfiguration(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless; unsubscribing stops both transfer
        /// results and automatic re-saves from reaching this object.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.connection.FileTransferStateChanged -= this.OnFileTransferStateChanged;
                    this.device.Model.AttributeChanged -= this.OnAttributeChanged;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Assembles the whole file text on every call, so the result always reflects the
        /// configuration values current at that moment.
        /// </summary>
        public void StartSaveConfiguration(bool forceFileUpload)
        {
            string text = this.configuration.GetPropertyValue<string>(this.configuration.NameProperty);
            // Cuts the name to the property's maximum length, for example "StageLeft" with
            // MaxLength 4 becomes "Stag"; a null name or no limit leaves it as is.
            if (text != null && this.configuration.NameProperty.MaxLength != null && text.Length > this.configuration.NameProperty.MaxLength.Value)
            {
                text = text.Substring(0, this.configuration.NameProperty.MaxLength.Value);
            }
            IPAddress propertyValue = this.configuration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress propertyValue2 = this.configuration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            string text2 = this.configuration.GetPropertyValue<bool>(ENet2DeviceConfigurationSympl.EnableDhcpProperty) ? KAE.H(58954) : KAE.H(58947);
            string text3 = KAE.H(58959) + text + KAE.H(59010) + string.Format(KAE.H(59017), propertyValue) + string.Format(KAE.H(59042), propertyValue2);
            // The DHCP entry is written only when that property is writable for this
            // configuration, even though text2 is always computed.
            if (this.configuration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                text3 = text3 + KAE.H(59071) + text2 + KAE.H(59010);
            }
            bool allDefault;
            text3 += this.BuildBusInterfaceSection(out allDefault);
            // With every interface at initial values and no force, nothing is uploaded and success
            // is reported at once; any non-default value or a forced save enqueues the file.
            if (!allDefault | forceFileUpload)
            {
                // A fresh object per upload identifies this transfer, so state changes from an
                // earlier upload or another sender are filtered out.
                object obj = new object();
                this.connection.EnqueueFileUpload(obj, KAE.H(59088), KAE.H(59129), ENetRunlevel.Application, false, EncodingHelper.ToConfigurationFile.GetBytes(text3), true);
                this.uploadToken = obj;
                return;
            }
            this.OnSaveFinished(new ValueEventArgs<bool>(true));
        }

        private void OnFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Compares by reference, so only the most recently started upload can end a save.
            if (e.Token != this.uploadToken)
            {
                return;
            }
            switch (e.CurrentState)
            {
            case ENetFileTransferState.Completed:
                this.OnSaveFinished(new ValueEventArgs<bool>(true));
                return;
            case ENetFileTransferState.Failed:
                this.OnSaveFinished(new ValueEventArgs<bool>(false));
                return;
            // Intermediate states are ignored; only Completed or Failed raise SaveFinished.
            default:
                return;
            }
        }

        private void OnAttributeChanged(object sender, AttributeEventArgs e)
        {
            BusInterface busInterface = e.Attribute.Owner as BusInterface;
            // Any attribute change on a tracked interface forces an upload, so values set back to
            // their initial state are still sent to the device.
            if (busInterface != null && this.busInterfaces.Contains(busInterface))
            {
                this.StartSaveConfiguration(true);
            }
        }

        /// <summary>
        /// Appends one numbered block per tracked interface and reports through allDefault whether
        /// all four values in every block equal their initial values; with no interfaces it returns
        /// an empty string and allDefault stays true.
        /// </summary>
        private string BuildBusInterfaceSection(out bool allDefault)
        {
            string text = string.Empty;
            allDefault = true;
            for (int i = 0; i < this.busInterfaces.Count; i++)
            {
                BusInterface busInterface = this.busInterfaces[i];
                int thresholdHigh = busInterface.GetAttributeValueOrDefault<int>(AnalogInputBusInterface.AttributeThresholdHigh);
                allDefault &= (thresholdHigh == AnalogInputBusInterface.AttributeThresholdHigh.InitialValue);
                int thresholdLow = busInterface.GetAttributeValueOrDefault<int>(AnalogInputBusInterface.AttributeThresholdLow);
                allDefault &= (thresholdLow == AnalogInputBusInterface.AttributeThresholdLow.InitialValue);
                int digitalSlot = busInterface.GetAttributeValueOrDefault<int>(AnalogInputBusInterface.AttributeDigitalSlot);
                allDefault &= (digitalSlot == AnalogInputBusInterface.AttributeDigitalSlot.InitialValue);
                int eventDelta = busInterface.GetAttributeValueOrDefault<int>(AnalogInputBusInterface.AttributeEventDelta);
                allDefault &= (eventDelta == AnalogInputBusInterface.AttributeEventDelta.InitialValue);
                // Blocks are numbered from 1, so two interfaces yield blocks 1 and 2.
                text = text + string.Format(KAE.H(61129), i + 1) + string.Format(KAE.H(61172), thresholdHigh) + string.Format(KAE.H(61207), thresholdLow) + string.Format(KAE.H(61244), digitalSlot) + string.Format(KAE.H(61279), eventDelta);
            }
            return text;
        }

        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            EventHandler<ValueEventArgs<bool>> eventHandler = this.SaveFinished;
            if (eventHandler == null)
            {
                return;
            }
            eventHandler(this, e);
        }

        private readonly LiveENet2InterfaceSympl connection;

        /// <summary>
        /// Kept so Dispose can detach from the same model it subscribed to.
        /// </summary>
        private readonly SystemDevice device;

        private readonly ENet2DeviceConfigurationSympl configuration;

        private readonly List<BusInterface> busInterfaces;

        /// <summary>
        /// Null until the first upload is enqueued; replaced by each new upload.
        /// </summary>
        private object uploadToken;

        private bool disposed;
    }
}
