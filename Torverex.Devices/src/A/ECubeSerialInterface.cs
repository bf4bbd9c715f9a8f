using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Accessors;
namespace A
{
    using Torverex.Base;
    using Torverex.Base.Utils;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.ENet.Protocol;
    using Torverex.Devices.ENet.Management;
    using Torverex.Devices.Interfaces.Protocols.ENet.Management;
    using Torverex.Devices.Interfaces.Serial;
    using Torverex.Devices.Interfaces.Serial.Topology;
    using Torverex.Base.Protection;
    using System;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// Class providing the functional interface of the E-CUBE platform RS-232 and RS-485 ports
    /// </summary>
    sealed class ECubeSerialInterface : LiveFunctionalInterface
    {
        /// <summary>
        /// Class to describe the packets to be held in the transmit queue
        /// </summary>
        sealed class TransmitPacket
        {
            /// <summary>
            /// Data to be sent
            /// </summary>
            public byte[] Data;

            /// <summary>
            /// Number of bytes sent so far
            /// </summary>
            public int BytesSent;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">device container for the interface object</param>
        /// <param name="liveInterface">live interface object to use for data transfers</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="liveInterface"/> is null.</exception>
        public ECubeSerialInterface(ISystemDevice device, LiveENet2InterfaceSympl liveInterface)
            : base(device, liveInterface)
        {
            // This check runs after the base constructor, which has already received the same
            // argument.
            if (liveInterface == null)
            {
                throw new ArgumentNullException(KAE.H(55735));
            }

            // The helper's constructor already tries to acquire and connect a device.
            this.serialHelper = new SymplRunlevelHelper(liveInterface); //Tracks runlevel and access to the live device
            liveInterface.MessageReceived += this.HandleMessageReceived; //we will handle responses from the device
            liveInterface.IsConnectedChanged += this.HandleIsConnectedChange; //we will handle reboots, etc.
            // A move from bootloader to application clears the configured flags so both ports are
            // set up again.
            this.serialHelper.RunlevelChanged += this.HandleVdpChanges; //we will handle Runlevel change events
            this.protectionService.CurrentLicenseLevelChanged += this.HandleLicenseLevelChange; //we will handle changes in License Level
        }

        /// <summary>
        /// Implements dispose of this object
        /// </summary>
        public override void Dispose()
        {
            // These unsubscribes mirror the constructor so that no handler runs on a disposed
            // interface.
            this.serialHelper.RunlevelChanged -= this.HandleVdpChanges;
            this.protectionService.CurrentLicenseLevelChanged -= this.HandleLicenseLevelChange;
            var liveENetInterface = LiveInterface as LiveENet2InterfaceSympl;
            if (liveENetInterface != null)
            {
                liveENetInterface.MessageReceived -= this.HandleMessageReceived;
                liveENetInterface.IsConnectedChanged -= this.HandleIsConnectedChange;
            }

            ((LiveDeviceHelper)serialHelper).J();
        }

        /// <summary>
        /// Refreshes the value of the attribute
        /// </summary>
        /// <param name="accessor">attribute accessor</param>
        public override void H(AttributeAccessorBase accessor)
        {
            // Index rules used throughout: RS-485 is port and channel 0, RS-232 is 1.
            if (accessor.Owner.Type == SerialRs485BusInterface.Type)
            {
                this.ConfigurePort(true);
            }
            else if (accessor.Owner.Type == SerialRs232BusInterface.Type)
            {
                this.ConfigurePort(false);
            }
        }

        /// <summary>
        /// Send data out the port.
        /// </summary>
        /// <param name="port">The port on which to send data</param>
        /// <param name="buffer">data to transmit</param>
        /// <returns>true if data was accepted for transfer, false if not</returns>
        public override bool SendData(int port, byte[] buffer)
        {
            // Only port 0 (RS-485) and port 1 (RS-232) exist. Any other port is refused without
            // queuing.
            if (port != 0 && port != 1)
            {
                return false;
            }

            // Sends the port configuration if needed. Data is still queued when the device is
            // unavailable, and true is returned.
            this.EnsureConfigured();

            Queue<TransmitPacket> queue;
            if (port == 0)
            {
                queue = this.rs485Queue;
                // The queue lock is shared with SendPending, which may run on a message-received
                // thread.
                lock (queue)
                {
                    // The caller's buffer is copied, so the caller may reuse it as soon as this
                    // returns.
                    byte[] baCopy = new byte[buffer.Length];
                    System.Buffer.BlockCopy(buffer, 0, baCopy, 0, buffer.Length);
                    this.rs485Queue.Enqueue(new TransmitPacket { Data = baCopy, BytesSent = 0 });
                }
                // Data leaves only while the port's allowed amount is non-zero. Otherwise it waits
                // for a device response to raise that amount.
                this.SendPending(true);
            }
            else
            {
                queue = this.rs232Queue;
                lock (queue)
                {
                    byte[] baCopy = new byte[buffer.Length];
                    System.Buffer.BlockCopy(buffer, 0, baCopy, 0, buffer.Length);
                    this.rs232Queue.Enqueue(new TransmitPacket { Data = baCopy, BytesSent = 0 });
                }
                this.SendPending(false);
            }
            return true;
        }


        /// <summary>
        /// Handles connection events from the device to see if we should issue updated Sympl commands.
        /// </summary>
        /// <param name="sender">object sending event</param>
        /// <param name="e">event parameters</param>
        void HandleIsConnectedChange(object sender, ValueChangedEventArgs<bool> e)
        {
            // If we have connected or reconnected, we will issue new commands to ensure proper state of
            // the E-CUBE device
            if (e.NewValue)
            {
                // After a reconnect the device may have lost its port settings, so both ports are
                // configured again on the next send or message.
                this.rs485Configured = false;
                this.rs232Configured = false;
            }
        }

        /// <summary>
        /// Handles a changes in the Run Level of the E-CUBE device.
        /// </summary>
        /// <param name="sender">Object sending event</param>
        /// <param name="e">EventArgs contain new Run Level</param>
        void HandleVdpChanges(object sender, ValueChangedEventArgs<ECubeRunlevel> e)
        {
            // If we have changed changed from bootloader to application,
            // we will issue new commands to ensure proper state of
            // the E-CUBE device
            if ((e.OldValue != ECubeRunlevel.Application) && (e.NewValue == ECubeRunlevel.Application))
            {
                // Only the bootloader-to-application transition triggers reconfiguration. Other
                // runlevel changes are ignored.
                this.rs485Configured = false;
                this.rs232Configured = false;
            }
        }

        /// <summary>
        /// Handles a change in the LiceseLevel
        /// Our capability to process messages on the port may have changed (Changing from a lite license to 
        /// Pro or above will result in the capability, whereas demoting to LITE license cause us to give up
        /// port processing)
        /// </summary>
        /// <param name="sender">Object that sent event</param>
        /// <param name="e">EventArgs contain old and new License Level</param>
        void HandleLicenseLevelChange(object sender, ValueChangedEventArgs<LicenseLevel> e)
        {
            // Reconfiguration is needed only when moving up past Sympholight2, because below that
            // GetDeviceState refuses access and no configuration was sent.
            if ((e.OldValue < LicenseLevel.Sympholight2) && (e.NewValue >= LicenseLevel.Sympholight2))
            {
                this.rs485Configured = false;
                this.rs232Configured = false;
            }
        }

        /// <summary>
        /// Ensures the RS-232 and RS-485 interface are currently configured properly.
        /// </summary>
        void EnsureConfigured()
        {

            // Each flag becomes true only when the device acknowledges that port's configuration
            // in HandleMessageReceived. Until then this resends on every call.
            if (!this.rs485Configured)
            {
                this.ConfigurePort(true);
            }

            if (!this.rs232Configured)
            {
                this.ConfigurePort(false);
            }
        }

        /// <summary>
        /// Updates the BaudRate, DataBits, Parity and StopBits parameters in the device to correspond
        /// with the host system
        /// </summary>
        /// <param name="rs485">a boolean true indicates the bus interface is RS-485</param>
        void ConfigurePort(bool rs485)
        {
            // Find the Bus
            BusInterface busInterface = Device.FindSoleInterface(rs485 ? SerialRs485BusInterface.Type : SerialRs232BusInterface.Type);
            // A device without this bus interface is left unconfigured, so its flag stays false.
            if (busInterface == null)
            {
                return;
            }

            // Find the Live connection
            RemoteENet2DeviceSympl live;
            // Anything but a live, connected, application-level device skips configuration, and no
            // lock is held in that case.
            if (serialHelper.GetDeviceState(out live) != EWA.H)
            {
                return;
            }

            // Read our Bus interface baudrate, databits, parity and stop bits
            int baudRate = (int)busInterface.GetAttributeValue<SerialBaudrate>(
                SerialBusInterfaceAttributes.AttributeBaudrate);
            // The enum values are cast straight to numbers, so they are taken to equal the bit
            // counts used in the byte-time formula below.
            int databits = (int)busInterface.GetAttributeValue<SerialDataBits>(
                SerialBusInterfaceAttributes.AttributeDatabits);
            int stopbits = (int)busInterface.GetAttributeValue<SerialStopBits>(
                SerialBusInterfaceAttributes.AttributeStopbits);
            var parity = busInterface.GetAttributeValue<SerialParity>(
                SerialBusInterfaceAttributes.AttributeParity);

            // Store data transmission throughput data which will be useful to determine
            // when transmission is complete
            if (rs485)
            {
                // Nanoseconds per byte are computed from start, data, parity and stop bits. For
                // 8N1 at 115200 baud: 1e9 × 10 / 115200 = 86805, the initial value.
                this.byteTime = 1000000000L * (1 + databits + (parity == SerialParity.None ? 0 : 1) + stopbits) / baudRate;
            }
            #region Send actions
            
            {

                // Instruct E-CUBE medium to perform reads with parameters
                // determined from our interface
                ENetECube ecube = ENet2MessageCreator.H(rs485 ? (byte)0 : (byte)1,
                                                    
                                                    (uint)baudRate,
                                                    (byte)databits,
                                                    parity,
                                                    (byte)stopbits);





                // Configuration is only sent here. The flag is set when the acknowledge arrives
                // and carries the chunk size.
                live.H(ecube,
                                       (IPEndPoint)null);


                // Instruct E-CUBE medium to constantly request inputs even with no
                // output transmissions in progress.

                var periodicize = ENet2MessageCreator.H(rs485 ? (byte)0 : (byte)1, (RZA)1, 1000, 100);
               

                live.H(
                    periodicize,
                    
                    (IPEndPoint)null);
            }

            #endregion // of Send actions

            // Ends the processing begun by the EWA.H result above.
            this.serialHelper.Release(); // Device may become available.
        }

        /// <summary>
        /// Send port data to the device.
        /// </summary>
        /// <param name="rs485">flag, by port, indicating whether the destination is an RS-485 port</param>
        void SendPending(bool rs485)
        {
            // Find queue and cookie
            uint curBytes;
            Queue<TransmitPacket> queue;
            if (rs485)
            {
                // Zero means the device has not granted any bytes yet, so nothing is sent.
                curBytes = this.rs485Amount;
                if (curBytes == 0) { return; }
                queue = this.rs485Queue;
                // The packet is looked at and removed under the queue lock, so concurrent
                // SendPending calls cannot send the same bytes twice.
                lock (queue)
                {
                    if (this.rs485Queue.Count == 0)
                    {
                        return;
                    }
                    var cook = this.rs485Queue.Peek();
                    // A remainder that fits in one chunk is sent whole, and the packet leaves the
                    // queue.
                    if (cook.Data.Length - cook.BytesSent <= curBytes)
                    {
                        RemoteENet2DeviceSympl live;
                        if (this.serialHelper.GetDeviceState(out live) == EWA.H)
                        {
                            // Send only the reamining data
                            byte[] portion = new byte[cook.Data.Length - cook.BytesSent];

                            System.Buffer.BlockCopy(cook.Data, cook.BytesSent, portion, 0, portion.Length);

                            // The packet is dequeued only when the send is accepted. Otherwise it
                            // stays at the head and is retried on the next call.
                            if (live.H(ENet2MessageCreator.H((byte)0, (portion)), (IPEndPoint)null))
                            {
                                this.rs485Queue.Dequeue();
                            }


                            long current = HighResolutionCounter.MicrosValue;


                            // At least 7 mSec, or twice the transmission time of the portion [in uSec]
                            long delay = Math.Max(7000L, this.byteTime * portion.Length / 500);

                            // send the request out
                            live.E(ENet2MessageCreator.H((byte)0, (RZA)1, 1000, 100), current + delay + 1000, current + delay, (IPEndPoint)null);
                      

                            // Must follow every EWA.H result, or other users of the helper stay
                            // blocked.
                            this.serialHelper.Release(); // Device may become available.
                        }
                    }
                    else
                    {
                        RemoteENet2DeviceSympl live;
                        if (this.serialHelper.GetDeviceState(out live) == EWA.H)
                        {
                            // Send only the chunk size allowed
                            byte[] portion = new byte[curBytes];

                            System.Buffer.BlockCopy(cook.Data, cook.BytesSent, portion, 0, portion.Length);

                            if (live.H(ENet2MessageCreator.H((byte)0, (portion)), (IPEndPoint)null))
                            {
                                // The offset advances only on an accepted send, so a refused chunk
                                // is sent again.
                                cook.BytesSent += (int)curBytes;
                            }

                            long current = HighResolutionCounter.MicrosValue;



                            // At least 7 mSec, or twice the transmission time of the portion [in uSec]
                            long delay = Math.Max(7000L, this.byteTime * portion.Length / 500);

                            // send the request out
                            live.E(ENet2MessageCreator.H((byte)0, (RZA)1, 1000, 100), (current + delay + 1000), (current + delay), (IPEndPoint)null);
                            this.serialHelper.Release(); // Device may become available.
                        }
                    }

                    return;
                }
            }

            // RS-232 follows the same chunking as RS-485, but no delayed status request is
            // scheduled here.
            curBytes = this.rs232Amount;
            if (curBytes == 0) { return; }
            queue = this.rs232Queue;
            lock (queue)
            {
                if (this.rs232Queue.Count == 0)
                {
                    return;
                }
                var cook = this.rs232Queue.Peek();
                if (cook.Data.Length - cook.BytesSent <= curBytes)
                {
                    RemoteENet2DeviceSympl live;
                    if (this.serialHelper.GetDeviceState(out live) == EWA.H)
                    {
                        // Send only the reamining data
                        byte[] portion = new byte[cook.Data.Length - cook.BytesSent];

                        System.Buffer.BlockCopy(cook.Data, cook.BytesSent, portion, 0, portion.Length);

                        if (live.H(ENet2MessageCreator.H((byte)1, portion), (IPEndPoint)null))
                        {
                            this.rs232Queue.Dequeue();
                        }
                        this.serialHelper.Release(); // Device may become available.
                    }
                }
                else
                {
                    RemoteENet2DeviceSympl live;
                    if (this.serialHelper.GetDeviceState(out live) == EWA.H)
                    {
                        // Send only the chunk size allowed
                        byte[] portion = new byte[curBytes];

                        System.Buffer.BlockCopy(cook.Data, cook.BytesSent, portion, 0, portion.Length);

                        if (live.H(ENet2MessageCreator.H((byte)1, portion), (IPEndPoint)null))
                        {
                            cook.BytesSent += (int)curBytes;
                        }
                        this.serialHelper.Release(); // Device may become available.
                    }
                }

                return;
            }
        }

        /// <summary>
        /// Cookie has been received
        /// </summary>
        /// <param name="sender">cookie receiver</param>
        /// <param name="args">message received</param>
        void HandleMessageReceived(object sender, ENet2MessageReceivedEventArgs args)
        {
           
            // Handle a port configuration acknowledge
            JOA controlResponse = args.Message as JOA;
            if (controlResponse != null)
            {
                // awf selects the port: 0 is RS-485, 1 is RS-232. Other values are ignored.
                byte rs_value = controlResponse.awf;
                switch (rs_value)
                {
                    // RS-485 port
                    case 0:
                        // The acknowledged amount becomes both the current chunk size and the
                        // value restored by later status responses.
                        this.rs485Amount = this.rs485DefaultAmount = controlResponse.E;
                        this.rs485Configured = true;
                        // Queued data waiting for configuration is sent as soon as the acknowledge
                        // arrives.
                        this.SendPending(true);

                        break;

                    // RS-232 port
                    case 1:
                        this.rs232Amount = this.rs232DefaultAmount = controlResponse.E;
                        this.rs232Configured = true;
                        this.SendPending(false);
                        break;

                }
            }


            // Handle a request status response
            EVA response = args.Message as EVA;
            if (response != null)
            {
                byte rs_value = response.awf;
                switch (rs_value)
                {
                    // RS-485 port
                    case 0:
                        {
                            // ZZA.E restores the acknowledged chunk size, and ZZA.I takes the size
                            // from the response. Other statuses leave it unchanged.
                            if (response.H == ZZA.E)
                            {
                                this.rs485Amount = this.rs485DefaultAmount;
                                this.SendPending(true);
                            }
                            else if (response.H == ZZA.I)
                            {
                                this.rs485Amount = response.awo;
                                this.SendPending(true);
                            }
                        }
                        break;

                    // RS-232 port
                    case 1:
                        {
                            if (response.H == ZZA.E)
                            {
                                this.rs232Amount = this.rs232DefaultAmount;
                                this.SendPending(false);
                            }
                            else if (response.H == ZZA.I)
                            {
                                this.rs232Amount = response.awo;
                                this.SendPending(false);
                            }
                        }
                        break;

                }
            }

            // Handle a port data transfer cookie
            SOA portDataResponse = args.Message as SOA;
            // Received data is passed on only for licence levels other than Demonstration and
            // ButlerMediaEnvironment. This check is separate from the Sympholight2 threshold used
            // for sending.
            if ((portDataResponse != null) && (this.IsReceiveLicensed()))
            {
                this.E(new SerialDataReceivedEventArgs(portDataResponse.awf, portDataResponse.awl, portDataResponse.awm));
            }



            // Handle a legacy request status response
            OOA portDataResponseLegacy = args.Message as OOA;
            // The older status message follows the same rules as the status response above, but
            // the size comes from awj.
            if (portDataResponseLegacy != null)
            {
                byte rs_value = portDataResponseLegacy.awf;
                switch (rs_value)
                {
                    // RS-485 port
                    case 0:
                        {
                            if (portDataResponseLegacy.H == ZZA.E)
                            {
                                this.rs485Amount = this.rs485DefaultAmount;
                                this.SendPending(true);
                            }
                            else if (portDataResponseLegacy.H == ZZA.I)
                            {
                                this.rs485Amount = portDataResponseLegacy.awj;
                                this.SendPending(true);
                            }
                        }
                        break;

                    // RS-232 port
                    case 1:
                        {
                            if (portDataResponseLegacy.H == ZZA.E)
                            {
                                this.rs232Amount = this.rs232DefaultAmount;
                                this.SendPending(false);
                            }
                            else if (portDataResponseLegacy.H == ZZA.I)
                            {
                                this.rs232Amount = portDataResponseLegacy.awj;
                                this.SendPending(false);
                            }
                        }
                        break;

                }
            }


            // Every incoming message retries configuration of any port not yet acknowledged.
            this.EnsureConfigured();
        }

        bool IsReceiveLicensed()
        {
            // This is read fresh on each message, so licence changes take effect without any
            // event.
            return ((protectionService.LicenseLevel != LicenseLevel.Demonstration) && (protectionService.LicenseLevel != LicenseLevel.ButlerMediaEnvironment));

        }


        /// <summary>
        /// Tracks whether the device is in the bootloader or app level
        /// </summary>
        readonly SymplRunlevelHelper serialHelper;

        /// <summary>
        /// RS-485 port configured
        /// </summary>
        bool rs485Configured;

        /// <summary>
        /// RS-232 port configured
        /// </summary>
        bool rs232Configured;

        /// <summary>
        /// Protection Service
        /// </summary>
        readonly IProtectionService protectionService = IoC.Get<IProtectionService>();

        /// <summary>
        /// RS-485 transmit queue
        /// </summary>
        readonly Queue<TransmitPacket> rs485Queue = new Queue<TransmitPacket>();

        /// <summary>
        /// RS-232 transmit queue
        /// </summary>
        readonly Queue<TransmitPacket> rs232Queue = new Queue<TransmitPacket>();

        /// <summary>
        /// RS-485 transfer amount acknowledged by the device
        /// </summary>
        uint rs485DefaultAmount;

        /// <summary>
        /// RS-232 transfer amount acknowledged by the device
        /// </summary>
        uint rs232DefaultAmount;

        /// <summary>
        /// RS-485 bytes that may be sent at once
        /// </summary>
        uint rs485Amount;

        /// <summary>
        /// RS-232 bytes that may be sent at once
        /// </summary>
        uint rs232Amount;

        /// <summary>
        /// Time to transmit one byte on the RS-485 bus [in nSec]
        /// </summary>
        long byteTime = 86805L;

    }
}
