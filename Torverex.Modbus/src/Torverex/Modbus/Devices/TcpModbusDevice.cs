/*
 * Modbus TCP device that passes each PDU to the transport unchanged, with no address byte or CRC,
 * and keeps its target IP address and port fixed from construction.
 */
namespace Torverex.Modbus.Devices {
    using System;
    using System.ComponentModel;
    using System.Net;
    using Configs;
    using Protocols;

    internal class TcpModbusDevice : ModbusDevice, ITcpModbusDevice, IModbusDevice, INotifyPropertyChanged {
        public TcpModbusDevice(Guid id, IDeviceConfig deviceConfig, IPAddress ipAddress, uint portNo)
            : base(id, deviceConfig, ModbusProtocolType.ModbusTcp, "<TODO:EmptyTCPName>") {
            IpAddress = ipAddress;
            PortNo = portNo;
        }

        public IPAddress IpAddress { get; }
        public uint PortNo { get; }

        protected override void SendPduData(byte[] pduData) {
            InternalSendDataFrameToDevice(pduData);
        }

        /// <summary>
        /// Every call throws NotSupportedException; received data does not pass through this
        /// override.
        /// </summary>
        protected override void ReceiveDataAndPrepareToPdu(byte[] data) {
            throw new NotSupportedException();
        }
    }
}
