/*
 * Gives a Modbus device RTU framing: each outgoing PDU gets the device's bus address byte in front
 * and a CRC behind. Incoming frames are checked for that address and CRC, and both are stripped
 * before the PDU is passed on. The device also carries a SerialBusId and announces its changes
 * through an event, so a registry can regroup devices by bus.
 */
namespace Torverex.Modbus.Devices {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Commands;
    using Configs;
    using Protocols;
    using Protocols.Tcp;

    /// <summary>
    /// Immutable pair holding the previous and the new value, carried by SerialBusIdChanged.
    /// </summary>
    internal sealed class ValueChangedEventArgs<TValueType> : EventArgs {
        public ValueChangedEventArgs(TValueType oldValue, TValueType newValue) {
            OldValue = oldValue;
            NewValue = newValue;
        }
        public TValueType OldValue { get; }
        public TValueType NewValue { get; }
    }

    internal class SerialModbusDevice : ModbusDevice, ISerialModbusDevice, IModbusDevice, INotifyPropertyChanged {
        private Guid _serialBusId;

        public SerialModbusDevice(Guid id, IDeviceConfig deviceConfig, byte busId, string name)
            : base(id, deviceConfig, ModbusProtocolType.ModbusRtu, name) {
            BusId = busId;
            // Starts with an empty SerialBusId, so the device belongs to no bus group until one is
            // set.
            _serialBusId = Guid.Empty;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                SerialBusGroup = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Address byte placed first in each sent frame and required first in each received frame.
        /// </summary>
        public byte BusId { get; set; }
        public Guid SerialBusId {
            get => _serialBusId;
            set {
                // Equal values return early, so the event fires only on an actual change.
                if (_serialBusId == value) {
                    return;
                }
                Guid oldSerialBusId = _serialBusId;
                _serialBusId = value;
                SerialBusIdChanged?.Invoke(this, new ValueChangedEventArgs<Guid>(oldSerialBusId, _serialBusId));
            }
        }
        public EventHandler<ValueChangedEventArgs<Guid>> SerialBusIdChanged;
        /// <summary>
        /// Back-reference set by SerialBusGroup.AddDevice and cleared by RemoveDevice,
        /// SerialBusGroups.Dispose and this Dispose.
        /// </summary>
        public SerialBusGroup SerialBusGroup { get; set; }

        /// <summary>
        /// Frames as address byte, then PDU, then the two bytes from AddModbusCrc. For example, a
        /// 5-byte PDU for BusId 1 becomes an 8-byte frame starting with 0x01.
        /// </summary>
        protected override void SendPduData(byte[] pduData) {
            List<byte> data = new List<byte>(pduData);
            data.Insert(0, BusId);
            InternalSendDataFrameToDevice(AddModbusCrc(data.ToArray()));
        }

        protected override void ReceiveDataAndPrepareToPdu(byte[] data) {
            OnReceivePduData(RemoveBusIdAndModbusCrc(data));
        }

        /// <summary>
        /// Appends the CRC high byte first, then the low byte. Input shorter than 2 bytes gives an
        /// empty array, so an empty PDU, which is one byte after the address is added, sends an
        /// empty frame.
        /// </summary>
        private static byte[] AddModbusCrc(byte[] pduData) {
            if ((pduData == null) || (pduData.Length < 2)) {
                return new byte[0];
            }

            ushort crc = Modbus.ModbusRtuCrc.CalcPduCrc(pduData, -1);
            List<byte> data = new List<byte>(pduData) {
                (byte) ((crc >> 8) & 0xFF),
                (byte) (crc & 0xFF)
            };

            return data.ToArray();
        }

        /// <summary>
        /// Frames under 4 bytes, frames addressed to another BusId and frames failing the CRC check
        /// all yield an empty array, which is still handed to OnReceivePduData.
        /// </summary>
        private byte[] RemoveBusIdAndModbusCrc(byte[] rtuData) {
            if ((rtuData == null) || (rtuData.Length < 4)) {
                return new byte[0];
            }
            if (rtuData[0] != BusId) {
                return new byte[0];
            }
            if (!Modbus.ModbusRtuCrc.CheckPduCrcFrame(rtuData)) {
                return new byte[0];
            }
            return Modbus.ModbusRtuCrc.RemoveBusIdAndCrcFromRtuFrame(rtuData);
        }
    }
}
