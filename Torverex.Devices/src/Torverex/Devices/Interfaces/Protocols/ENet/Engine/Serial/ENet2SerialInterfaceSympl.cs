/*
 * Runs two serial ports on a Sympl eNet2 device: port 0 as RS485 master and port 1 as RS232, each
 * with a FIFO of outgoing buffers. SendData copies the caller's bytes into a queue entry, requests
 * configuration for any unconfirmed port and calls SendIfPossible. SendIfPossible sends the head
 * entry whole, or in pieces no larger than the transmit space the device last reported. Device
 * messages drive the rest: a config response sets the buffer size and marks the port configured,
 * send responses and serial events refresh the free space and restart sending, and received data
 * is raised only when licensed. Connection, runlevel and license events clear the configured
 * flags, so the next send or incoming message reconfigures both ports.
 */
using System;
using System.Collections.Generic;

using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;

using Torverex.Contracts.Internal.EventArgs;

using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Serial;
using Torverex.Devices.Interfaces.Serial.Topology;

using PrepareSendMessageResult = Torverex.Devices.Interfaces.Protocols.ENet.Engine.FunctionalInterfacePrepareSendMessageResult;
namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.Serial {
    internal sealed class ENet2SerialInterfaceSympl :
        ENetSerialInterface {
        /// <summary>
        /// One queued transmission. AlreadySent is the offset of the first byte the device has not
        /// yet accepted. The receive settings are used only on the RS485 port, when its final piece
        /// is sent.
        /// </summary>
        private class TxBufferEntry {
            public byte[] Data;
            public int AlreadySent;

            public uint ReceiveTimeoutMs;
            public uint ReceiveWatermark;
        }

        /// <summary>
        /// These receive settings go out with every configuration and with the receive re-enable
        /// after a partial RS485 piece. SendData also falls back to the timeout and watermark when
        /// given zero.
        /// </summary>
        private const ECubeSerialRxFlags DefaultRxFlags =
            ECubeSerialRxFlags.RxEnable;
        private const uint DefaultRxWatermark        = 1000u;
        private const uint DefaultRxTimeout          = 100u;
        private readonly ENet2FunctionalInterfaceAssistantSympl _assistant;
        /// <summary>
        /// Set only when the device answers a configuration request, not when the request is sent,
        /// so ConfigureIfNeeded keeps resending until a response arrives.
        /// </summary>
        private bool _port1Configured;
        private bool _port2Configured;
        /// <summary>
        /// Transmit buffer capacity per port, as given in the configuration response; it is copied
        /// back into the current size when the device reports its buffer empty.
        /// </summary>
        private uint _maxTxBufferSize1;
        private uint _maxTxBufferSize2;
        /// <summary>
        /// Free transmit space the device last reported. It is zero until configured, and zero
        /// blocks SendIfPossible. Sending does not lower it; only device messages change it.
        /// </summary>
        private uint _currentTxBufferSize1;
        private uint _currentTxBufferSize2;

        // RS485 character transmit time, in ns.
        private long _rs485CharacterSendTime = 1000000000L *
                                               (1 + 8 + 1) /
                                               115200;

        private readonly IProtectionService _protectionService =
            IoC.Get<IProtectionService>();

        /// <summary>
        /// Port 0 queue, which is also the lock object guarding it in SendData and SendIfPossible.
        /// </summary>
        private readonly Queue<TxBufferEntry> _txQueue1 =
            new Queue<TxBufferEntry>();

        private readonly Queue<TxBufferEntry> _txQueue2 =
            new Queue<TxBufferEntry>();

        public ENet2SerialInterfaceSympl(ISystemDevice               device,
                                    LiveENet2InterfaceSympl driver)
            : base(device, driver) {
            if(driver == null)
                throw new ArgumentNullException("driver");

            _assistant =
                new ENet2FunctionalInterfaceAssistantSympl(driver);
            driver.MessageReceived +=
                HandleManagedENetDeviceMessageReceived;
            driver.IsConnectedChanged +=
                HandleManagedENetDeviceIsConnectedChanged;

            _assistant.RunlevelChanged += HandleDeviceRunlevelChanged;

            _protectionService.CurrentLicenseLevelChanged +=
                HandleProtectionServiceCurrentLicenseLevelChanged;
        }

        public override void Dispose() {
            _assistant.RunlevelChanged -= HandleDeviceRunlevelChanged;

            _protectionService.CurrentLicenseLevelChanged -=
                HandleProtectionServiceCurrentLicenseLevelChanged;

            var driver = LiveInterface as LiveENet2InterfaceSympl;
            if(driver != null) {
                driver.MessageReceived -=
                    HandleManagedENetDeviceMessageReceived;
                driver.IsConnectedChanged -=
                    HandleManagedENetDeviceIsConnectedChanged;
            }

            _assistant.Dispose();
        }

        public override void UpdateFromBusInterface(
            IAttributeAccessorBase attribute) {
            // The owner of the changed attribute picks the port to reconfigure; attributes of any
            // other bus type are ignored.
            if(attribute.Owner.Type ==
               SerialRs485MasterBusInterface.Type) {
                ConfigureDevice(true);
            } else if(attribute.Owner.Type ==
                      SerialRs232BusInterface.Type) {
                ConfigureDevice(false);
            }
        }

        public override bool SendData(int     port,
                                      byte[]  buffer,
                                      uint    receiveTimeoutMs = 0,
                                      uint    receiveWatermark = 0,
                                      uint    maxQueueItems    = 100) {
            // Returns false only for a port other than 0 or 1. Otherwise the data is queued and
            // true is returned even if nothing could be sent yet. buffer must not be null.
            if(port != 0 && port != 1) {
                return false;
            }

            // Requests configuration for any port not yet confirmed; its response is what later
            // lets the queue drain.
            ConfigureIfNeeded();

            if(port == 0) {
                lock(_txQueue1) {
                    // The caller's array is copied, so later changes to it do not alter queued
                    // data.
                    var data = new byte[buffer.Length];
                    Buffer.BlockCopy(buffer,
                                     0,
                                     data,
                                     0,
                                     buffer.Length);

                    // Drops the oldest entries, even one partly sent, until at most maxQueueItems
                    // remain, then adds the new one, so the queue can hold maxQueueItems plus one.
                    // With maxQueueItems 0, everything queued is discarded first.
                    while(_txQueue1.Count > maxQueueItems) {
                        _txQueue1.Dequeue();
                    }

                    // A zero timeout or watermark means the defaults, 100 and 1000.
                    _txQueue1.Enqueue(
                        new TxBufferEntry() {
                            Data             = data,
                            AlreadySent      = 0,
                            ReceiveTimeoutMs = receiveTimeoutMs == 0
                                                   ? DefaultRxTimeout
                                                   : receiveTimeoutMs,
                            ReceiveWatermark = receiveWatermark == 0
                                                   ? DefaultRxWatermark
                                                   : receiveWatermark
                        });
                }

                SendIfPossible(true);
            } else {
                lock(_txQueue2) {
                    var data = new byte[buffer.Length];
                    Buffer.BlockCopy(buffer,
                                     0,
                                     data,
                                     0,
                                     buffer.Length);

                    // Port 1 entries are not trimmed and keep zero receive settings, which the
                    // RS232 path never reads.
                    _txQueue2.Enqueue(
                        new TxBufferEntry() {
                            Data = data, AlreadySent = 0
                        });
                }

                SendIfPossible(false);
            }

            return true;
        }

        private void HandleManagedENetDeviceIsConnectedChanged(
            object                                         sender,
            ValueChangedEventArgs<bool> e) {
            // Reconnecting forces both ports to be configured again.
            if(e.NewValue) {
                _port1Configured = false;
                _port2Configured = false;
            }
        }

        private void HandleDeviceRunlevelChanged(
            object                                                   sender,
            ValueChangedEventArgs<ECubeRunlevel> e) {
            // Only entering Application from another runlevel resets the flags.
            if(e.OldValue != ECubeRunlevel.Application &&
               e.NewValue == ECubeRunlevel.Application) {
                _port1Configured = false;
                _port2Configured = false;
            }
        }

        private void HandleProtectionServiceCurrentLicenseLevelChanged(
            object                                          sender,
            ValueChangedEventArgs<LicenseLevel> e) {
            // Only a rise from below LicenseALP50 to LicenseALP50 or higher resets the flags;
            // changes that stay on one side do not.
            if(e.OldValue < LicenseLevel.LicenseALP50 &&
               e.NewValue >= LicenseLevel.LicenseALP50) {
                _port1Configured = false;
                _port2Configured = false;
            }
        }

        private void ConfigureIfNeeded() {
            if(!_port1Configured) {
                ConfigureDevice(true);
            }

            if(!_port2Configured) {
                ConfigureDevice(false);
            }
        }

        private void ConfigureDevice(bool rs485) {
            var bus =
                Device.FindSoleInterface(
                    rs485
                        ? SerialRs485MasterBusInterface.Type
                        : SerialRs232BusInterface.Type);

            // Nothing happens when the device has no bus interface of the requested kind. RS485
            // maps to device port 0 and RS232 to port 1.
            if(bus == null) {
                return;
            }

            RemoteENet2DeviceSympl dev;
            if(_assistant.PrepareSendMessage(out dev) ==
               PrepareSendMessageResult.Success) {
                var baudRate =
                    (int)bus.GetAttributeValue(SerialBusInterfaceAttributes.AttributeBaudrate);
                
                var dataBits = (int)
                    bus.GetAttributeValue(SerialBusInterfaceAttributes.AttributeDatabits);
                
                var stopBits = (int)
                    bus.GetAttributeValue(SerialBusInterfaceAttributes.AttributeStopbits);
                
                var parity =
                    bus.GetAttributeValue(SerialBusInterfaceAttributes.AttributeParity);

                if(rs485) {
                    // Character time in ns is bits per character times 1e9 divided by baud, where
                    // the extra 1 is the start bit. Example: 9600 baud, 8 data bits, no parity and
                    // 1 stop bit give 1e10 / 9600 = 1041666 ns. The field's default, 10 bits at
                    // 115200, is 86805.
                    _rs485CharacterSendTime =
                        1000000000L *
                        (dataBits + 1 + (parity == SerialParity.None
                                             ? 0
                                             : 1) + stopBits) /
                        baudRate;
                }

                // The configuration and a receive enable with the default settings go out
                // together, between one prepare and finalize.
                dev.SendIfConnected(
                    ENet2MessageCreator.CreateENetECubeSerialConfig(
                        rs485 ? (byte)0 : (byte)1,
                        (uint) baudRate,
                        (byte) dataBits,
                        parity,
                        (byte) stopBits));

                dev.SendIfConnected(
                    ENet2MessageCreator.CreateENetECubeSerialReceive(
                        rs485 ? (byte)0 : (byte)1,
                        DefaultRxFlags,
                        DefaultRxWatermark,
                        DefaultRxTimeout));

                _assistant.FinalizeSendMessage();
            }
        }

        /// <summary>
        /// Sends at most one message per call: the head entry's whole remainder if it fits in the
        /// free space, otherwise exactly bufSize bytes. An entry leaves the queue only when
        /// SendIfConnected accepts its last piece. A failed send leaves AlreadySent unchanged, so
        /// the same bytes are tried next time.
        /// </summary>
        private void SendIfPossible(bool rs485) {
            var bufSize = rs485
                              ? _currentTxBufferSize1
                              : _currentTxBufferSize2;
            // Zero free space, including before the first configuration response, sends nothing;
            // the next buffer report calls this again.
            if(bufSize == 0) {
                return;
            }

            var queue = rs485 ? _txQueue1 : _txQueue2;
            // The per-port queue is locked for the whole send, so SendData cannot enqueue or trim
            // it meanwhile.
            lock(queue) {
                if(rs485) {
                    if(_txQueue1.Count == 0) {
                        return;
                    }

                    var entry = _txQueue1.Peek();
                    // Example: with free space 64 and 150 bytes left, this call sends 64, a later
                    // call sends 64 more, and the final 22 go through this branch.
                    if(entry.Data.Length - entry.AlreadySent <= bufSize) {
                        RemoteENet2DeviceSympl dev;
                        if(_assistant.PrepareSendMessage(out dev) ==
                           PrepareSendMessageResult.Success) {
                            var chunk = new byte[entry.Data.Length - entry.AlreadySent];
                            Buffer.BlockCopy(entry.Data,
                                             entry.AlreadySent,
                                             chunk,
                                             0,
                                             chunk.Length);

                            if(dev.SendIfConnected(
                                   ENet2MessageCreator
                                       .CreateENetECubeSerialSend(
                                           0,
                                           chunk))) {
                                _txQueue1.Dequeue();
                            }

                            var t1 = HighResolutionCounter.Microseconds;

                            // The ns product divided by 500 equals twice the transmit time in
                            // microseconds, with a floor of 7000. Example: 64 bytes at 86805 ns
                            // per character give 5555520 / 500 = 11111.
                            var timeout =
                                Math.Max(7000,
                                        (_rs485CharacterSendTime * chunk.Length) / 500);

                            // The scheduled receive re-enable gets two times, t1 + timeout and
                            // 1000 later. The final piece uses the entry's own watermark and
                            // timeout.
                            dev.ScheduleIfConnected(
                                ENet2MessageCreator
                                    .CreateENetECubeSerialReceive(
                                        0,
                                        ECubeSerialRxFlags.RxEnable,
                                        entry.ReceiveWatermark,
                                        entry.ReceiveTimeoutMs),
                                t1 + timeout + 1000,
                                t1 + timeout);

                            _assistant.FinalizeSendMessage();
                        }
                    } else {
                        RemoteENet2DeviceSympl dev;
                        if(_assistant.PrepareSendMessage(out dev) ==
                           PrepareSendMessageResult.Success) {
                            var chunk = new byte[(int) bufSize];
                            Buffer.BlockCopy(entry.Data,
                                             entry.AlreadySent,
                                             chunk,
                                             0,
                                             chunk.Length);

                            if(dev.SendIfConnected(
                                   ENet2MessageCreator
                                       .CreateENetECubeSerialSend(
                                           0,
                                           chunk))) {
                                entry.AlreadySent +=
                                    (int) bufSize;
                            }

                            var t1 = HighResolutionCounter.Microseconds;

                            var timeout =
                                Math.Max(7000,
                                        (_rs485CharacterSendTime * chunk.Length) / 500);

                            // A partial piece re-arms receive with the default watermark and
                            // timeout instead of the entry's.
                            dev.ScheduleIfConnected(
                                ENet2MessageCreator
                                    .CreateENetECubeSerialReceive(
                                        0,
                                        ECubeSerialRxFlags.RxEnable,
                                        DefaultRxWatermark,
                                        DefaultRxTimeout),
                                t1 + timeout + 1000,
                                t1 + timeout);

                            _assistant.FinalizeSendMessage();
                        }
                    }
                } else {
                    // Port 1 follows the same whole-or-partial rule but schedules no receive
                    // re-enable.
                    if(_txQueue2.Count == 0) {
                        return;
                    }

                    var entry = _txQueue2.Peek();
                    if(entry.Data.Length - entry.AlreadySent <= bufSize) {
                        RemoteENet2DeviceSympl dev;
                        if(_assistant.PrepareSendMessage(out dev) ==
                           PrepareSendMessageResult.Success) {
                            var chunk = new byte[entry.Data.Length - entry.AlreadySent];
                            Buffer.BlockCopy(entry.Data,
                                             entry.AlreadySent,
                                             chunk,
                                             0,
                                             chunk.Length);

                            if(dev.SendIfConnected(
                                   ENet2MessageCreator
                                       .CreateENetECubeSerialSend(
                                           1,
                                           chunk))) {
                                _txQueue2.Dequeue();
                            }

                            _assistant.FinalizeSendMessage();
                        }
                    } else {
                        RemoteENet2DeviceSympl dev;
                        if(_assistant.PrepareSendMessage(out dev) ==
                           PrepareSendMessageResult.Success) {
                            var chunk = new byte[(int) bufSize];
                            Buffer.BlockCopy(entry.Data,
                                             entry.AlreadySent,
                                             chunk,
                                             0,
                                             chunk.Length);

                            if(dev.SendIfConnected(
                                   ENet2MessageCreator
                                       .CreateENetECubeSerialSend(
                                           1,
                                           chunk))) {
                                entry.AlreadySent +=
                                    (int) bufSize;
                            }

                            _assistant.FinalizeSendMessage();
                        }
                    }
                }
            }
        }

        private void HandleManagedENetDeviceMessageReceived(
            object                                    sender,
            ENet2MessageReceivedEventArgs e) {
            var configResponse =
                e.Message as ENetECubeSerialConfigResponse;
            // A configuration response sets both current and maximum space for its port, confirms
            // the port and starts draining its queue; other port numbers are ignored.
            if(configResponse != null) {
                switch(configResponse.Port) {
                    case 0:
                        _currentTxBufferSize1 =
                            _maxTxBufferSize1 =
                                configResponse.BufferSizeTx;
                        _port1Configured = true;
                        SendIfPossible(true);
                        break;

                    case 1:
                        _currentTxBufferSize2 =
                            _maxTxBufferSize2 =
                                configResponse.BufferSizeTx;
                        _port2Configured = true;
                        SendIfPossible(false);
                        break;
                }
            }

            var sendResponse = e.Message as ENetECubeSerialSendResponse;
            if(sendResponse != null) {
                switch(sendResponse.Port) {
                    case 0:
                        // TxBufferEmpty restores the full capacity, TxBufferLow sets the space the
                        // device reports, and any other buffer state leaves the space unchanged.
                        switch(sendResponse.BufferState) {
                            case ECubeSerialBufferState.TxBufferEmpty:
                                _currentTxBufferSize1 =
                                    _maxTxBufferSize1;
                                SendIfPossible(true);
                                break;

                            case ECubeSerialBufferState.TxBufferLow:
                                _currentTxBufferSize1 =
                                    sendResponse.TxBufferSpaceRemining;
                                SendIfPossible(true);
                                break;
                        }

                        break;

                    case 1:
                        switch(sendResponse.BufferState) {
                            case ECubeSerialBufferState.TxBufferEmpty:
                                _currentTxBufferSize2 =
                                    _maxTxBufferSize2;
                                SendIfPossible(false);
                                break;

                            case ECubeSerialBufferState.TxBufferLow:
                                _currentTxBufferSize2 =
                                    sendResponse.TxBufferSpaceRemining;
                                SendIfPossible(false);
                                break;
                        }

                        break;
                }
            }

            var recvData = e.Message as ENetECubeSerialReceiveData;
            // Received data is passed on with its port number and flags, and is dropped while
            // unlicensed.
            if(recvData != null && IsLicensed()) {
                OnDataReceived(
                    new SerialDataReceivedEventArgs(recvData.Port,
                                                    recvData.Data,
                                                    recvData.DataFlags));
            }

            // Serial events carry the same buffer states as send responses, with Param as the
            // remaining space.
            var recvEvent = e.Message as ENetECubeSerialEvent;
            if(recvEvent != null) {
                switch(recvEvent.Port) {
                    case 0:
                        switch(recvEvent.Event) {
                            case ECubeSerialBufferState.TxBufferEmpty:
                                _currentTxBufferSize1 =
                                    _maxTxBufferSize1;
                                SendIfPossible(true);
                                break;

                            case ECubeSerialBufferState.TxBufferLow:
                                _currentTxBufferSize1 = recvEvent.Param;
                                SendIfPossible(true);
                                break;
                        }

                        break;

                    case 1:
                        switch(recvEvent.Event) {
                            case ECubeSerialBufferState.TxBufferEmpty:
                                _currentTxBufferSize2 =
                                    _maxTxBufferSize2;
                                SendIfPossible(false);
                                break;

                            case ECubeSerialBufferState.TxBufferLow:
                                _currentTxBufferSize2 = recvEvent.Param;
                                SendIfPossible(false);
                                break;
                        }

                        break;
                }
            }

            // Runs after every message, so an unconfigured port has its configuration resent each
            // time the device sends anything.
            ConfigureIfNeeded();
        }

        /// <summary>
        /// Any license level counts except NotLicensed and LicenseDemo.
        /// </summary>
        private bool IsLicensed() {
            return _protectionService.LicenseLevel !=
                   LicenseLevel.NotLicensed &&
                   _protectionService.LicenseLevel !=
                   LicenseLevel.LicenseDemo;
        }
    }
}
