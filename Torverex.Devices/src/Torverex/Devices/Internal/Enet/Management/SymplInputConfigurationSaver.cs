/*
 * Writes a Sympl input device's settings to the device as a text file through the file-transfer
 * handler. The text holds the configured name, IP address, subnet mask, the DHCP setting when that
 * setting is writable, and four threshold and slot values for each analog input bus interface. If
 * every analog value still equals its attribute's initial value, the upload is skipped unless a
 * save is forced. In that case the save is reported as successful straight away. The constructor
 * starts a save at once. A later attribute change on a tracked analog input forces a new upload.
 * SaveFinished reports the result of the most recent upload, matched by its token.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.Interfaces.AnalogIo.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

namespace Torverex.Devices.Internal.Enet.Management
{
    internal sealed class SymplInputConfigurationSaver : UZD, IDisposable
    {
        private readonly ZPY _fileTransferHandler;

        private readonly ISystemDevice _sympholightDevice;

        private readonly ENet2DeviceConfigurationSympl _deviceConfiguration;

        /// <summary>
        /// Filled once in the constructor. Bus interfaces added to the device afterwards are
        /// neither written nor watched.
        /// </summary>
        private readonly List<IBusInterface> _analogInputBusInterfaces;

        /// <summary>
        /// Each upload gets a new object, and transfer events are compared by reference against it.
        /// Events from an earlier upload that was replaced by a newer one are ignored.
        /// </summary>
        private object _uploadToken;

        private bool _disposed;

        public SymplInputConfigurationSaver(ZPY aFileTransferHandler, ISystemDevice aSympholightDevice, ENet2DeviceConfigurationSympl aDeviceConfigurationSympholight)
        {
            if (aFileTransferHandler == null)
            {
                throw new ArgumentNullException(LFD.K(56277));
            }
            if (aSympholightDevice == null)
            {
                throw new ArgumentNullException(LFD.K(30458));
            }
            if (aDeviceConfigurationSympholight == null)
            {
                throw new ArgumentNullException(LFD.K(56298));
            }
            // The device must be a SymplInput node. Any other type is rejected before any event is
            // subscribed.
            if (aSympholightDevice.Type != SymplNodeTypes.SymplInput)
            {
                throw new ArgumentException(LFD.K(56325), LFD.K(30458));
            }
            _analogInputBusInterfaces = new List<IBusInterface>();
            for (int i = 0; i < aSympholightDevice.BusInterfaces.Count; i++)
            {
                if (aSympholightDevice.BusInterfaces[i].Descriptor.Type == AnalogInputBusInterface.Type)
                {
                    _analogInputBusInterfaces.Add(aSympholightDevice.BusInterfaces[i]);
                }
            }
            _fileTransferHandler = aFileTransferHandler;
            _sympholightDevice = aSympholightDevice;
            _deviceConfiguration = aDeviceConfigurationSympholight;
            // The transfer-state handler is subscribed before the first save starts, so the first
            // upload's outcome can be observed.
            aFileTransferHandler.FileTransferStateChanged += OnFileTransferStateChanged;
            ((IAttributedElement)aSympholightDevice).Model.AttributeChanged += OnAttributeChanged;
            // This first save runs inside the constructor, before any caller can subscribe to
            // SaveFinished. An immediate success in the all-defaults case therefore reaches no
            // listener.
            StartSaveConfiguration(forceFileUpload: false);
        }

        public void Dispose()
        {
            Dispose(aDisposing: true);
        }

        /// <summary>
        /// Only unsubscribes the two event handlers. After the first call, further calls return at
        /// once.
        /// </summary>
        protected void Dispose(bool aDisposing)
        {
            if (_disposed)
            {
                return;
            }
            if (aDisposing)
            {
                _fileTransferHandler.FileTransferStateChanged -= OnFileTransferStateChanged;
                ((IAttributedElement)_sympholightDevice).Model.AttributeChanged -= OnAttributeChanged;
            }
            _disposed = true;
        }

        public event EventHandler<ValueEventArgs<bool>> SaveFinished;

        public void StartSaveConfiguration(bool forceFileUpload)
        {
            string text = _deviceConfiguration.GetPropertyValue(_deviceConfiguration.NameProperty);
            // The name is cut to the property's maximum length. For example, with a MaxLength of
            // 16, a 20-character name keeps its first 16 characters. A null name or no maximum
            // leaves the name unchanged.
            if (text != null && _deviceConfiguration.NameProperty.MaxLength.HasValue && text.Length > _deviceConfiguration.NameProperty.MaxLength.Value)
            {
                text = text.Substring(0, _deviceConfiguration.NameProperty.MaxLength.Value);
            }
            IPAddress propertyValue = _deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.IpAddressProperty);
            IPAddress propertyValue2 = _deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.SubnetMaskProperty);
            bool propertyValue3 = _deviceConfiguration.GetPropertyValue(ENet2DeviceConfigurationSympl.EnableDhcpProperty);
            string text2 = (propertyValue3 ? LFD.K(55892) : LFD.K(55885));
            string text3 = LFD.K(55897) + text + LFD.K(55948) + string.Format(LFD.K(55955), propertyValue) + string.Format(LFD.K(55980), propertyValue2);
            // The DHCP line is added only when the configuration allows that property to be
            // written.
            if (_deviceConfiguration.CanWrite(ENet2DeviceConfigurationSympl.EnableDhcpProperty))
            {
                text3 = text3 + LFD.K(56009) + text2 + LFD.K(55948);
            }
            text3 += BuildAnalogInputConfiguration(out var outAllDefaults);
            // An upload happens when some analog value differs from its default, or when forced.
            // Otherwise success is reported without contacting the device.
            if (!outAllDefaults || forceFileUpload)
            {
                object obj = new object();
                _fileTransferHandler.EnqueueFileUpload(obj, LFD.K(56026), LFD.K(56067), ENetRunlevel.ENet2, false, EPY.ago.GetBytes(text3), true);
                _uploadToken = obj;
            }
            else
            {
                OnSaveFinished(new ValueEventArgs<bool>(true));
            }
        }

        private void OnFileTransferStateChanged(object sender, ENetFileTransferStateEventArgs e)
        {
            // Only the Finished and Failed states raise SaveFinished, as true and false. Every
            // other state is ignored.
            if (e.Token == _uploadToken)
            {
                switch (e.CurrentState)
                {
                    case ENetFileTransferState.Finished:
                        OnSaveFinished(new ValueEventArgs<bool>(true));
                        break;
                    case ENetFileTransferState.Failed:
                        OnSaveFinished(new ValueEventArgs<bool>(false));
                        break;
                }
            }
        }

        private void OnAttributeChanged(object sender, AttributeEventArgs e)
        {
            // Attribute changes whose owner is not one of the tracked analog input interfaces are
            // ignored.
            IBusInterface busInterface = e.Attribute.Owner as IBusInterface;
            if (busInterface != null && _analogInputBusInterfaces.Contains(busInterface))
            {
                // The save is forced so that a value set back to its initial value still gets
                // written. Without forcing, that change would look all-default and be skipped.
                StartSaveConfiguration(forceFileUpload: true);
            }
        }

        /// <summary>
        /// Each interface gets a 1-based index in the text, so the first one is written as 1. With
        /// no analog interfaces the result is an empty string and aAllDefaults stays true.
        /// </summary>
        private string BuildAnalogInputConfiguration(out bool aAllDefaults)
        {
            string text = string.Empty;
            aAllDefaults = true;
            for (int i = 0; i < _analogInputBusInterfaces.Count; i++)
            {
                IAttributedElement attributedElement = (IAttributedElement)_analogInputBusInterfaces[i];
                int attributeValueOrDefault = attributedElement.GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdHigh);
                // aAllDefaults stays true only while every attribute of every interface equals its
                // InitialValue. Once it turns false it stays false, but the remaining values are
                // still read for the text.
                aAllDefaults = aAllDefaults && attributeValueOrDefault == AnalogInputBusInterface.AttributeThresholdHigh.InitialValue;
                int attributeValueOrDefault2 = attributedElement.GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdLow);
                aAllDefaults = aAllDefaults && attributeValueOrDefault2 == AnalogInputBusInterface.AttributeThresholdLow.InitialValue;
                int attributeValueOrDefault3 = attributedElement.GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeDigitalSlot);
                aAllDefaults = aAllDefaults && attributeValueOrDefault3 == AnalogInputBusInterface.AttributeDigitalSlot.InitialValue;
                int attributeValueOrDefault4 = attributedElement.GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeEventDelta);
                aAllDefaults = aAllDefaults && attributeValueOrDefault4 == AnalogInputBusInterface.AttributeEventDelta.InitialValue;
                text = text + string.Format(LFD.K(56094), i + 1) + string.Format(LFD.K(56137), attributeValueOrDefault) + string.Format(LFD.K(56172), attributeValueOrDefault2) + string.Format(LFD.K(56209), attributeValueOrDefault3) + string.Format(LFD.K(56244), attributeValueOrDefault4);
            }
            return text;
        }

        private void OnSaveFinished(ValueEventArgs<bool> e)
        {
            SaveFinished?.Invoke(this, e);
        }
    }
}
