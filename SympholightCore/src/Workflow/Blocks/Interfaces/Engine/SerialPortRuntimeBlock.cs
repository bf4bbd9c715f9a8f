/*
 * Runs a workflow block that relays strings between workflow ports and a device's serial
 * interface, with one PortSet per channel. Strings arriving on a channel's in-port go straight to
 * the bound interface. When no interface is bound and buffering is enabled, they are encoded into
 * that channel's ring buffer and flushed one entry per channel whenever a device or interface is
 * bound again. Incoming bytes from the DataReceived event are decoded and chunked by
 * SerialPortLogic, queued as (channel, text) pairs, and drained in RunInternal, which forwards
 * matching chunks to the channel's out-port. A timer countdown flushes partial text that never
 * completes a chunk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Torverex.Base.Collections;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Data;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces;

using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal class SerialPortRuntimeBlock : InterfaceBasedRuntimeBlock<ISerialInterface>
    {
        #region Nested classes

        /// <summary>
        /// Per-channel state: the two ports, the six properties, a ring buffer for strings held
        /// back while no interface is bound, and Timeout, a countdown started from ReceiveTimeout's
        /// value and lowered by OnTimerElapsed.
        /// </summary>
        private class PortSet
        {
            public int Timeout;
            public RingBuffer SendBuffer;
            public RuntimeDataPort<String> MessageInPort;
            public RuntimeDataPort<String> MessageOutPort;
            public RuntimeBlockProperty<StringEncoding> EncodingIn;
            public RuntimeBlockProperty<StringEncoding> EncodingOut;
            public StringRuntimeBlockProperty SearchString;
            public StringRuntimeBlockProperty SeparatorString;
            public Int64RuntimeBlockProperty ReceiveTimeout;
            public Int64RuntimeBlockProperty ReceivedBytesThreshold;
        }
        #endregion Nested classes

        #region Private fields

        /// <summary>
        /// Chunks waiting for RunInternal, tagged with their channel index; every access, from the
        /// data handler, the drain and the target-invalid clear, goes through ExecuteAtomicaly.
        /// </summary>
        private readonly Queue<Tuple<int,string>> _receivedData;
        /// <summary>
        /// Index i is both the PortSet of channel i and the channel number passed to the interface
        /// and reported in its events; it must stay aligned with the SerialPortLogic buffers.
        /// </summary>
        private readonly List<PortSet> _serialPortSet;
        /// <summary>
        /// Holds each channel's partially received text between data events.
        /// </summary>
        private readonly SerialPortLogic _portLogic;
        #endregion Private fields

        #region Constructor(s)

        public SerialPortRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType blockType, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider, IFunctionalInterfaceRepository<ISerialInterface> interfaceRepository, Guid blockId, Object designTimeBlockIdentifier, ReadOnlyCollection<SerialPortDescriptorSet> portDescriptorSets, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId)
            : base(owner, notifyInitialized, blockType, devicesManager, interfaceProvider, interfaceRepository, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
        {
            // A null list throws ArgumentException before any field is set.
            if (portDescriptorSets == null)
            {
                throw new ArgumentException("portDescriptorSets");
            }

            _portLogic = new SerialPortLogic();
            _receivedData = new Queue<Tuple<int,string>>();

            _serialPortSet = new List<PortSet>(portDescriptorSets.Count);
            // Both lists are cleared at the end of every pass, so each pass creates only the
            // current channel's ports and properties, starting at index 0.
            var portDescriptors = new List<IPortDescriptor>();
            var propertyDescriptors = new List<BlockPropertyDescriptor>();
            for (var portSetIndex = 0; portSetIndex < portDescriptorSets.Count; portSetIndex++)
            {
                var serialPortDescriptorSet = portDescriptorSets[portSetIndex];

                portDescriptors.Add(serialPortDescriptorSet.MessageInPort);
                portDescriptors.Add(serialPortDescriptorSet.MessageOutPort);

                propertyDescriptors.Add(serialPortDescriptorSet.EncodingIn);
                propertyDescriptors.Add(serialPortDescriptorSet.EncodingOut);
                propertyDescriptors.Add(serialPortDescriptorSet.SearchString);
                propertyDescriptors.Add(serialPortDescriptorSet.SeparatorString);
                propertyDescriptors.Add(serialPortDescriptorSet.ReceiveTimeout);
                propertyDescriptors.Add(serialPortDescriptorSet.ReceivedBytesThreshold);

                var ports = CreateRuntimePorts(portDescriptors);
                var properties = CreateRuntimeProperties(propertyDescriptors);

                // The casts rely on the add order above: ports 0 and 1 are in and out, and
                // properties 0 to 5 are EncodingIn, EncodingOut, SearchString, SeparatorString,
                // ReceiveTimeout and ReceivedBytesThreshold.
                var portSet = new PortSet
                {
                    Timeout = (int)((Int64RuntimeBlockProperty)properties[4]).Value,
                    SendBuffer = new RingBuffer((int)GetPropertyValue<long, long>(SerialPortBlock.PropertyRingBufferSize)),
                    MessageInPort = (RuntimeDataPort<String>)ports[0],
                    MessageOutPort = (RuntimeDataPort<String>)ports[1],
                    EncodingIn = (RuntimeBlockProperty<StringEncoding>)properties[0],
                    EncodingOut = (RuntimeBlockProperty<StringEncoding>)properties[1],
                    SearchString = (StringRuntimeBlockProperty)properties[2],
                    SeparatorString = (StringRuntimeBlockProperty)properties[3],
                    ReceiveTimeout = (Int64RuntimeBlockProperty)properties[4],
                    ReceivedBytesThreshold = (Int64RuntimeBlockProperty)properties[5]
                };

                // The PortSet and its SerialPortLogic buffer are added in the same pass, so
                // channel i sits at index i in both lists.
                _serialPortSet.Add(portSet);

                AddPorts(ports);
                AddProperties(properties);

                _portLogic.AddBuffer();
                
                portDescriptors.Clear();
                propertyDescriptors.Clear();
            }

            // Binds the device's serial interface, if it has one, once all channels exist.
            GetDevice();
        }
        #endregion Constructor(s)

        #region Protected methods

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);
            if (_serialPortSet != null && _portLogic != null)
            {
                for (var i = 0; i < _serialPortSet.Count; i++)
                {
                    var portSet = _serialPortSet[i];

                    //have partial data
                    if (_portLogic.IsPortValid(i) && _portLogic.IsDataPresent(i))
                    {
                        // Each tick removes 100 from a channel's countdown, and only while that
                        // channel holds undelivered text. New data that doesn't complete a chunk
                        // doesn't restart it; with ReceiveTimeout 500, five ticks with text
                        // pending bring it to 0.
                        portSet.Timeout -= 100;
                        // Feeding zero bytes makes UpdateReceivedData check the buffer again; when
                        // no chunk results, the expired countdown makes it flush the whole buffer
                        // as one packet and restart Timeout.
                        if (portSet.Timeout <= 0)
                        {
                            // timeout occured - make sure that the old implementation works
                            UpdateReceivedData(i, new byte[0]);
                        }
                    }
                }
            }
        }

        protected override bool RunInternal(Object initiator, Object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks,  ref bool blockRequestedReschedule)
        {
            // Stays null unless a send helper reads an in-port value that depends on blocks which
            // haven't produced it yet.
            waitingForBlocks = null;
            //get
            if (initiator is RuntimePort sender)
            {
                // A ClearBuffer pulse empties every channel's send ring buffer and sends nothing.
                if (sender.PortDescriptor == SerialPortBlock.ClearBuffer)
                {
                    for (var i=0; i<_serialPortSet.Count; i++)
                    {
                        _serialPortSet[i].SendBuffer.Clear();
                    }
                    
                }
                else if (Interface != null)
                {
                    // With an interface bound the string is sent now; otherwise it is read and
                    // kept only when PropertyEnableBuffer is true.
                    SendStringToHardware(sender, ref waitingForBlocks);
                }
                else if (GetPropertyValue<Boolean, Boolean>(SerialPortBlock.PropertyEnableBuffer))
                {
                    WriteStringToSendBuffer(sender, ref waitingForBlocks);
                }
            }

            // Runs on every call, whatever the initiator, so chunks queued by the data handler
            // reach the out-ports whenever the block is scheduled.
            TryGetStringFromHardware();

            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            //make sure to reset this as well
            if (property.Descriptor == SerialPortBlock.PropertyRingBufferSize)
            {
                for (var i = 0; i < _serialPortSet.Count; i++)
                {
                    // Every channel gets a new empty buffer of the new size, so strings waiting to
                    // be sent are discarded.
                    _serialPortSet[i].SendBuffer = new RingBuffer((int)((RuntimeBlockProperty<Int64>)property).Value);
                }
            }
        }

        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);

            if (port.Identifier.StartsWith("DataIn", StringComparison.Ordinal))
            {
                // The helper's result is 1-based, so subtracting 1 gives the PortSet index.
                var portIndex = SerialPortBlock.GetDataInportIdentifierIndex(port.Identifier)-1;

                // An index past the end appends a new PortSet holding only this port and a fresh
                // ring buffer, plus its text buffer; an existing index just gets its port
                // replaced.
                if (portIndex >= _serialPortSet.Count)
                {
                    var portSet = new PortSet
                    {
                        MessageInPort = (RuntimeDataPort<String>)port,
                        SendBuffer = new RingBuffer((int)GetPropertyValue<Int64, Int64>(SerialPortBlock.PropertyRingBufferSize))
                    };
                    _serialPortSet.Add(portSet);
                    _portLogic.AddBuffer();
                }
                else
                {
                    _serialPortSet[portIndex].MessageInPort = (RuntimeDataPort<String>) port;
                }
            }
            else if (port.PortDescriptor.Identifier.StartsWith("DataOut", StringComparison.Ordinal))
            {
                // Out-ports follow the same append-or-replace rule as in-ports.
                var portIndex = SerialPortBlock.GetDataOutportIdentifierIndex(port.Identifier)-1;
                if (portIndex >= _serialPortSet.Count)
                {
                    var portSet = new PortSet
                    {
                        MessageOutPort = (RuntimeDataPort<String>)port,
                        SendBuffer = new RingBuffer((int)GetPropertyValue<Int64, Int64>(SerialPortBlock.PropertyRingBufferSize))
                    };
                    _serialPortSet.Add(portSet);
                    _portLogic.AddBuffer();
                }
                else
                {
                    _serialPortSet[portIndex].MessageOutPort = (RuntimeDataPort<String>)port;
                }
            }
        }

        protected override void OnPortRemoved(RuntimePort port)
        {
            base.OnPortRemoved(port);

            // find port set with port
            for (var i=0; i<_serialPortSet.Count; i++)
            {
                var portSet = _serialPortSet[i];
                // Only the first set that uses the port is removed; a port in no set changes
                // nothing.
                if (port == portSet.MessageInPort
                    || port == portSet.MessageOutPort)
                {
                    // The matching _portLogic buffer goes with the port set, so later port sets
                    // keep lining up with their buffer indices.
                    _serialPortSet.RemoveAt(i);
                    _portLogic.RemoveBuffer(i);
                    return;
                }
            }
        }

        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            // Each of the six per-channel properties follows the same append-or-replace rule as
            // OnPortCreated, matched by identifier prefix.
            if (property.Identifier.StartsWith("EncodingIn", StringComparison.Ordinal))
            {
                var propertyIndex = SerialPortBlock.GetEncodingInIdentiferIndex(property.Identifier)-1;

                if (propertyIndex >= _serialPortSet.Count)
                {
                    var portSet = new PortSet
                    {
                        EncodingIn = (RuntimeBlockProperty<StringEncoding>) property,
                        SendBuffer = new RingBuffer((int)GetPropertyValue<Int64, Int64>(SerialPortBlock.PropertyRingBufferSize))
                    };
                    _serialPortSet.Add(portSet);
                    _portLogic.AddBuffer();
                }
                else
                {
                    _serialPortSet[propertyIndex].EncodingIn = (RuntimeBlockProperty<StringEncoding>) property;
                }
            }
            else if (property.Identifier.StartsWith("EncodingOut", StringComparison.Ordinal))
            {
                var propertyIndex = SerialPortBlock.GetEncodingOutIdentiferIndex(property.Identifier)-1;

                if (propertyIndex >= _serialPortSet.Count)
                {
                    var portSet = new PortSet
                    {
                        EncodingOut = (RuntimeBlockProperty<StringEncoding>) property,
                        SendBuffer = new RingBuffer((int)GetPropertyValue<Int64, Int64>(SerialPortBlock.PropertyRingBufferSize))
                    };
                    _serialPortSet.Add(portSet);
                    _portLogic.AddBuffer();
                }
                else
                {
                    _serialPortSet[propertyIndex].EncodingOut = (RuntimeBlockProperty<StringEncoding>) property;
                }
            }
            else if (property.Identifier.StartsWith("SearchString", StringComparison.Ordinal))
            {
                var propertyIndex = SerialPortBlock.GetSearchStringIdentiferIndex(property.Identifier)-1;

                if (propertyIndex >= _serialPortSet.Count)
                {
                    var portSet = new PortSet
                    {
                        SearchString = (StringRuntimeBlockProperty) property,
                        SendBuffer = new RingBuffer((int)GetPropertyValue<Int64, Int64>(SerialPortBlock.PropertyRingBufferSize))
                    };
                    _serialPortSet.Add(portSet);
                    _portLogic.AddBuffer();
                }
                else
                {
                    _serialPortSet[propertyIndex].SearchString = (StringRuntimeBlockProperty) property;
                }
            }
            else if (property.Identifier.StartsWith("SeparatorString", StringComparison.Ordinal))
            {
                var propertyIndex = SerialPortBlock.GetSeparatorStringNameIdentifierIndex(property.Identifier)-1;

                if (propertyIndex >= _serialPortSet.Count)
                {
                    var portSet = new PortSet
                    {
                        SeparatorString = (StringRuntimeBlockProperty) property,
                        SendBuffer = new RingBuffer((int)GetPropertyValue<Int64, Int64>(SerialPortBlock.PropertyRingBufferSize))
                    };
                    _serialPortSet.Add(portSet);
                    _portLogic.AddBuffer();
                }
                else
                {
                    _serialPortSet[propertyIndex].SeparatorString = (StringRuntimeBlockProperty) property;
                }
            }
            else if (property.Identifier.StartsWith("ReceiveTimeout", StringComparison.Ordinal))
            {
                var propertyIndex = SerialPortBlock.GetReceiveTimeoutNameIdentifierIndex(property.Identifier)-1;

                if (propertyIndex >= _serialPortSet.Count)
                {
                    var portSet = new PortSet
                    {
                        ReceiveTimeout = (Int64RuntimeBlockProperty)property,
                        SendBuffer = new RingBuffer((int)GetPropertyValue<Int64, Int64>(SerialPortBlock.PropertyRingBufferSize))
                    };
                    _serialPortSet.Add(portSet);
                    _portLogic.AddBuffer();
                }
                else
                {
                    _serialPortSet[propertyIndex].ReceiveTimeout = (Int64RuntimeBlockProperty)property;
                }

                // A created ReceiveTimeout property also restarts the countdown from its value.
                _serialPortSet[propertyIndex].Timeout = (int)_serialPortSet[propertyIndex].ReceiveTimeout.Value;
            }
            else if (property.Identifier.StartsWith("ReceivedBytesThreshold", StringComparison.Ordinal))
            {
                var propertyIndex = SerialPortBlock.GetReceivedBytesThresholdNameIdentifierIndex(property.Identifier)-1;

                if (propertyIndex >= _serialPortSet.Count)
                {
                    var portSet = new PortSet
                    {
                        ReceivedBytesThreshold = (Int64RuntimeBlockProperty)property,
                        SendBuffer = new RingBuffer((int)GetPropertyValue<Int64, Int64>(SerialPortBlock.PropertyRingBufferSize))
                    };
                    _serialPortSet.Add(portSet);
                    _portLogic.AddBuffer();
                }
                else
                {
                    _serialPortSet[propertyIndex].ReceivedBytesThreshold = (Int64RuntimeBlockProperty)property;
                }
            }
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);

            // Binding to the new target first lets the flush below send buffered strings to the
            // new device.
            GetDevice();
            WriteInitialValuesToDevice();
        }

        protected override void OnIsTargetValidChanged(Boolean isTargetValid)
        {
            base.OnIsTargetValidChanged(isTargetValid);

            if (isTargetValid)
            {
                GetDevice();
                WriteInitialValuesToDevice();
            }
            else
            {
                // Drops the interface and discards delivered-but-unread chunks; partial text in
                // SerialPortLogic and the send ring buffers are kept.
                SetInterface(null);
                ExecuteAtomicaly(() => _receivedData.Clear());
            }
        }

        protected override void OnLiveDeviceChanged(ILiveDevice oldDevice, ILiveDevice newDevice)
        {
            base.OnLiveDeviceChanged(oldDevice, newDevice);
            // Rebinds to whatever serial interface the new live device offers, then flushes
            // buffered sends.
            GetDevice();
            WriteInitialValuesToDevice();
        }

        protected override void OnInterfaceAdded(ISerialInterface ifc)
        {
            base.OnInterfaceAdded(ifc);

            // Routes the new interface's incoming bytes to UpdateReceivedData, then flushes
            // buffered sends.
            ifc.DataReceived += HandleSerialInterfaceDataReceived;

            WriteInitialValuesToDevice();
        }

        protected override void OnInterfaceRemoved(ISerialInterface ifc)
        {
            base.OnInterfaceRemoved(ifc);

            // Stops the removed interface from feeding received data into this block.
            ifc.DataReceived -= HandleSerialInterfaceDataReceived;
        }
        #endregion Protected methods

        #region Private methods

        private void WriteInitialValuesToDevice()
        {
            // Does nothing unless an interface is bound and buffering is enabled.
            if(Interface != null && GetPropertyValue<Boolean, Boolean>(SerialPortBlock.PropertyEnableBuffer))
            {
                for(Int32 portIndex = 0; portIndex < _serialPortSet.Count; portIndex++)
                {
                    var portSet = _serialPortSet[portIndex];
                    // Each call takes at most one entry per channel, and sends it only if Remove
                    // reports one.
                    if (portSet.SendBuffer.Remove(out var data))
                    {
                        Interface.SendData(portIndex, data, 0,0,100);
                    }
                }
            }
        }

        private void GetDevice()
        {
            if (Interface != null)
            {
                // The handler is detached before clearing, because any interface bound below is
                // subscribed again.
                Interface.DataReceived -= HandleSerialInterfaceDataReceived;
                SetInterface(null);
            }

            // With no device, no live device or no serial interface, the block ends up without an
            // interface.
            if (Device?.LiveDevice != null)
            {
                var ifs = _interfaceProvider.GetFunctionalInterfaces(Device.LiveDevice);
                if (ifs != null)
                {
                    for (int i=0; i<ifs.Length; i++)
                    {
                        // The first functional interface that implements ISerialInterface is
                        // bound; later ones are ignored.
                        var eif = ifs[i] as ISerialInterface;
                        if (eif != null)
                        {
                            eif.DataReceived += HandleSerialInterfaceDataReceived;
                            SetInterface(eif);
                            break;
                        }
                    }
                }
            }
        }

        private void TryGetStringFromHardware()
        {
            var incomingDataCount = 0;
            // The count is read under the lock and refreshed after each dequeue, so items the
            // handler adds meanwhile are drained too, while forwarding runs outside the lock.
            ExecuteAtomicaly(() => { incomingDataCount = _receivedData.Count; });

            while (incomingDataCount > 0)
            {
                Tuple<int, string> inputPacket = null;
                ExecuteAtomicaly(() =>
                    {
                        inputPacket = _receivedData.Dequeue();
                        incomingDataCount = _receivedData.Count;
                    }
                );

                // Packets for a channel index no longer in the list are dropped.
                if (inputPacket.Item1 >= 0
                    && inputPacket.Item1 < _serialPortSet.Count)
                {
                    var portSet = _serialPortSet[inputPacket.Item1];
                    var searchString = portSet.SearchString.Value;

                    // Only chunks containing the channel's search string reach the out-port; an
                    // empty search string matches every chunk.
                    if (inputPacket.Item2.Contains(searchString))
                    {
                        portSet.MessageOutPort.SetValueFromOwner(this, inputPacket.Item2);
                    }
                }
            }
        }
        
        private void SendStringToHardware(RuntimePort sender, ref List<RuntimeBlock> waitingForBlocks)
        {
            for (int i=0; i<_serialPortSet.Count; i++)
            {
                var portSet = _serialPortSet[i];
                // Matches the channel by the sender's port descriptor and handles only the first
                // match.
                if (sender.PortDescriptor == portSet.MessageInPort.PortDescriptor)
                {
                    portSet.MessageInPort.GetValue(portSet.MessageInPort, out String value, out waitingForBlocks);

                    // When the value isn't available yet nothing is sent, and the wait list goes
                    // back to the scheduler through RunInternal's out parameter.
                    if (waitingForBlocks != null)
                    {
                        break;
                    }

                    // Outgoing strings use EncodingIn, while received bytes are decoded with
                    // EncodingOut.
                    Interface.SendString(i, value, portSet.EncodingIn.Value);
                    break;
                }
            }
        }

        private void WriteStringToSendBuffer(RuntimePort sender, ref List<RuntimeBlock> waitingForBlocks)
        {
            for (int i=0; i<_serialPortSet.Count; i++)
            {
                var portSet = _serialPortSet[i];
                if (sender.PortDescriptor == portSet.MessageInPort.PortDescriptor)
                {
                    portSet.MessageInPort.GetValue(portSet.MessageInPort, out String value, out waitingForBlocks);

                    if (waitingForBlocks != null)
                    {
                        break;
                    }

                    // Stored already encoded, so a later change of EncodingIn doesn't alter queued
                    // entries.
                    portSet.SendBuffer.Add(BinUtils.StringToBin(value, portSet.EncodingIn.Value));
                    break;
                }
            }
        }

        private void HandleSerialInterfaceDataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            // The event's port number is used directly as the PortSet index.
            UpdateReceivedData(e.Port, e.Buffer);
        }

        private void UpdateReceivedData(int port, byte[] receivedData)
        {
            String[] substringData;
            // Data for an index without a buffer is ignored.
            if (_portLogic.IsPortValid(port))
            {
                var portSet = _serialPortSet[port];

                // Missing properties fall back to ANSI, no separator, a threshold of 512 and a
                // countdown of 500.
                var encoding = portSet.EncodingOut != null ? portSet.EncodingOut.Value : StringEncoding.ANSI;
                var seperator = portSet.SeparatorString != null ? portSet.SeparatorString.Value : String.Empty;
                var threshold = portSet.ReceivedBytesThreshold != null ? (int)portSet.ReceivedBytesThreshold.Value : 512;
                var timeout = portSet.ReceiveTimeout != null ? (int)portSet.ReceiveTimeout.Value : 500;

                // Decode the received bytes
                string stringData = SerialPortLogic.DecodeData(receivedData, encoding);

                // add deocded bytes to buffer
                _portLogic.AddDataToBuffer(port, stringData);

                // With "ab|cdefg", separator "|" and threshold 3, this returns "ab", "cde", "fg";
                // the first two are queued and "fg" stays buffered.
                substringData = _portLogic.GetPartialData(port, seperator, threshold);

                if (substringData != null)
                {
                    // A non-null result always has at least two entries, so at least one chunk is
                    // queued, each with its own schedule request, and the last entry is skipped
                    // because it is still buffered.
                    for (var i = 0; i < substringData.Length - 1; i++)
                    {
                        ExecuteAtomicaly(() => _receivedData.Enqueue(new Tuple<int, String>(port, substringData[i])));
                        Owner.ScheduleBlock(this);
                    }

                    // A delivered chunk restarts the countdown.
                    portSet.Timeout = timeout;
                }
                else
                {
                    // just process the string, data handed to us will not have the '\n' and '\r' receipt indicators attached
                    if (portSet.Timeout <= 0)
                    {
                        //use receiveTimeout to indicate end of packet
                        var data = _portLogic.GetData(port);
                        // Everything buffered, however short, is taken out at once and queued as
                        // one packet.
                        ExecuteAtomicaly(() => _receivedData.Enqueue(new Tuple<int, String>(port, data)));
                        
                        // timeout occured - make sure that the old implementation works
                        portSet.Timeout = timeout;
                        Owner.ScheduleBlock(this);
                    }
                }
            }
        }
        #endregion Private methods
    }
}
