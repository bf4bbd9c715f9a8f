namespace A
{
    /// <summary>
    /// Maintains a reference to an <see cref="Torverex.Devices.ENet.Management.RemoteENetDevice"/>.
    /// </summary>
    internal abstract class QPY : CZD
    {
        private readonly YPY                                                 managedInterface;

        private readonly object                                              syncRoot      = new object();
        private readonly System.Threading.ManualResetEvent                   releasedEvent = new System.Threading.ManualResetEvent(true); // Used to wait until the remote device is released.
        private          bool                                                isDisposed;
        private          Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice remoteDevice;
        private volatile bool                                                isInUse;

        protected QPY(YPY owner)
        {
            managedInterface = owner;
            managedInterface.OnEvent += OnManagedEvent;
            ProbeRemoteDevice();
        }

        public void MY()
        {
            if(!isDisposed)
            {
                isDisposed = true;
                managedInterface.OnEvent -= OnManagedEvent;

                Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device = DetachRemoteDevice(false);
                if(device != null)
                {
                    device.KeepConnected = false;
                    managedInterface.O(ref device);
                }
                releasedEvent.Dispose();
            }
        }

        #region IEnetAgent Members
        public bool P(Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice a)
        {
            DetachRemoteDevice(true);
            return true;
        } // End of method P.

        /// <summary>
        /// Handles an <see cref="Torverex.Devices.Contracts.Internal.Common.Enums.EnetEvent.RemoteDeviceDisconnected"/>
        /// event. Removes a reference to an <see cref="Torverex.Devices.ENet.Management.RemoteENetDevice"/>.
        /// </summary>
        public void I(Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice a)
        {
            DetachRemoteDevice(true);
        } // End of method I.
        #endregion

        /// <summary>
        /// Gets a reference to an <see cref="Torverex.Devices.ENet.Management.RemoteENetDevice"/> of type <typeparamref name="TDevice"/>.
        /// </summary>
        protected TDevice MY<TDevice>() where TDevice : Torverex.Devices.ENet.Management.RemoteENetDevice
        {
            if(isDisposed)
            {
                return default(TDevice);
            }

            Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device = AcquireRemoteDevice();
            if(device is TDevice)
            {
                return device as TDevice;
            }

            O();
            return default(TDevice);
        } // End of method MY<TDevice>.

        protected void O()
        {
            try
            {
                System.Threading.Monitor.Enter(syncRoot);
                if(isInUse)
                {
                    isInUse = false;
                    releasedEvent.Set();
                    System.Threading.Monitor.Exit(syncRoot); // Releases the lock kept since the remote device was acquired.
                } // End if we are currently using the remote device
            } // End try
            finally
            {
                System.Threading.Monitor.Exit(syncRoot);
            } // End finally
        } // End of method O.

        private void KeepRemoteConnected()
        {
            Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device = remoteDevice;
            if(device != null)
            {
                device.KeepConnected = true;
            }
            return;
        } // End of method KeepRemoteConnected.

        private Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice AcquireRemoteDevice()
        {
            if(isDisposed)
            {
                return null;
            }

            try
            {
                System.Threading.Monitor.Enter(syncRoot);
                if(!isInUse)
                {
                    if(remoteDevice != null)
                    {
                        isInUse = true;
                        releasedEvent.Reset();
                        System.Threading.Monitor.Enter(syncRoot); // Kept until the remote device is released.
                        return remoteDevice;
                    }
                    else
                    {
                        Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device;
                        if(managedInterface.S(this, out device))
                        {
                            remoteDevice = device;
                            KeepRemoteConnected();
                            isInUse = true;
                            releasedEvent.Reset();
                            System.Threading.Monitor.Enter(syncRoot); // Kept until the remote device is released.
                            return remoteDevice;
                        }
                    } // End if already exists
                } // End if we are not currently using the remote device
                else
                {
                    throw new System.InvalidOperationException(LFD.K(57953)/*Internal Error E9988.*/);
                } // End Else
            } // End try
            finally
            {
                System.Threading.Monitor.Exit(syncRoot);
            } // End finally

            return null;
        } // End of method AcquireRemoteDevice.

        /// <summary>
        /// Waits until the link is released and removes and releases the reference to a remote device.
        /// Releases the remote device handler if <paramref name="release"/> is true.
        /// </summary>
        /// <param name="release"></param>
        private Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice DetachRemoteDevice(bool release)
        {
            Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device;
            try
            {
                System.Threading.Monitor.Enter(syncRoot);
                while(isInUse)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                    releasedEvent.WaitOne();
                    System.Threading.Monitor.Enter(syncRoot);
                }
                device       = remoteDevice;
                remoteDevice = null;
            } // End try
            finally
            {
                System.Threading.Monitor.Exit(syncRoot);
            } // End finally

            if(release && device != null)
            {
                managedInterface.O(ref device);
            }
            return device;
        } // End of method DetachRemoteDevice.

        private void ProbeRemoteDevice()
        {
            if(AcquireRemoteDevice() != null)
            {
                O();
            }
        } // End of method ProbeRemoteDevice.

        private void OnManagedEvent(object sender, Torverex.Contracts.Internal.Common.ValueEventArgs<Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums.ManagedENetDeviceEvent> e)
        {
            switch(e.Value)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums.ManagedENetDeviceEvent.RemoteDeviceReconnected:
                {
                    ProbeRemoteDevice();
                    KeepRemoteConnected();
                    break;
                } // End case RemoteDeviceReconnected

                case Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums.ManagedENetDeviceEvent.RemoteDeviceDisconnected:
                {
                    DetachRemoteDevice(true);
                    break;
                } // End case RemoteDeviceDisconnected

                default:
                {
                    return;
                } // End default
            } // End switch
        } // End of method OnManagedEvent.
    } // End of class QPY.
}

namespace A
{
    /// <summary>
    /// Inherits the <c>SerialBusInterface</c> to use a <see cref="Torverex.Devices.ENet.Management.RemoteENetDevice"/>
    /// as back-end for communication.
    /// </summary>
    internal sealed class IPY : A.WPY
    {
        private          bool       port0Configured;
        private          bool       port1Configured;
        private          uint       port0BufferSize;
        private          uint       port1BufferSize;
        private          uint       port0FreeSpace;
        private          uint       port1FreeSpace;
        private readonly EY         license  = Torverex.Base.IoC.Get<EY>();

        private readonly System.Collections.Generic.Queue<IPY.SendItem> port0Queue = new System.Collections.Generic.Queue<IPY.SendItem>();
        private readonly System.Collections.Generic.Queue<IPY.SendItem> port1Queue = new System.Collections.Generic.Queue<IPY.SendItem>();
        private readonly XPY                                            remoteDevice;
        private          long                                           characterTimeNs = 86805; // 115200bps - For 10bit, 1 start, 1 stop, no parity

        public IPY(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice device, ZPY   liveInterface) : base(device, liveInterface)
        {
            if(liveInterface == null)
            {
                throw new System.ArgumentNullException(LFD.K(58040)/*Argument {0} must not be null.*/);
            }

            remoteDevice                        = new XPY(liveInterface);
            liveInterface.MessageReceived      += OnMessageReceived;
            liveInterface.IsConnectedChanged   += OnIsConnectedChanged;
            remoteDevice.MY                    += OnRunlevelChanged;
            license.M                          += OnLicenseLevelChanged;
            return;
        } // End of constructor.

        /// <summary>
        /// Releases the remote object and the interface.
        /// </summary>
        public override void Dispose()
        {
            remoteDevice.MY -= OnRunlevelChanged;
            license.M       -= OnLicenseLevelChanged;

            ZPY enetLiveInterface = LiveInterface as ZPY;
            if(enetLiveInterface != null)
            {
                 enetLiveInterface.MessageReceived    -= OnMessageReceived;
                 enetLiveInterface.IsConnectedChanged -= OnIsConnectedChanged;
            }

            ((QPY)remoteDevice).MY();
            return;
        } // End of method Dispose.

        /// <summary>
        /// Ensures that the serial settings on the remote device are up to date.
        /// </summary>
        public override void K(Torverex.Devices.Contracts.Internal.Configuration.Accessors.IAttributeAccessorBase accessor)
        {
            if(object.ReferenceEquals(accessor.Owner.Type, Torverex.Devices.Interfaces.Serial.Topology.SerialRs485MasterBusInterface.Type))
            {
                ConfigureSerialPort(true);
            }
            else if(object.ReferenceEquals(accessor.Owner.Type, Torverex.Devices.Interfaces.Serial.Topology.SerialRs232BusInterface.Type))
            {
                ConfigureSerialPort(false);
            } // End if attribute has been changed
            return;
        } // End of method K.

        /// <summary>
        /// Sends data asynchronously to a specific port with optional receive parameters.
        /// If <paramref name="receiveWatermark"/> is non-zero:
        /// the receiving device will return when in total at least <paramref name="receiveWatermark"/> bytes has been received.
        /// Can therefore be used as a watermark, notifying the controller when at least this number of bytes can be read.
        /// If <paramref name="receiveTimeoutMs"/> is non-zero:
        /// the receiving device will return after at most the specified amount of time, even if less than <paramref name="receiveWatermark"/> bytes has been received.
        /// </summary>
        public override bool SendData(int port, byte[] buffer, uint receiveTimeoutMs = 0, uint receiveWatermark = 0, uint maxQueueItems = 100)
        {
            if(port < 0 || port > 1)
            {
                return false;
            }

            EnsureSerialSettings();
            if(port == 0)
            {
                lock(port0Queue)
                {
                    byte[] array = new byte[buffer.Length];
                    System.Buffer.BlockCopy(buffer, 0, array, 0, buffer.Length);
                    while(port0Queue.Count > maxQueueItems)
                    {
                        port0Queue.Dequeue();
                    }
                    port0Queue.Enqueue(new SendItem() { Data = array, Offset = 0, ReceiveTimeout = receiveTimeoutMs == 0 ? 100 : receiveTimeoutMs, ReceiveWatermark = receiveWatermark == 0 ? 1000 : receiveWatermark });
                }
                SendQueued(true);
            }
            else
            {
                lock(port1Queue)
                {
                    byte[] array = new byte[buffer.Length];
                    System.Buffer.BlockCopy(buffer, 0, array, 0, buffer.Length);
                    port1Queue.Enqueue(new SendItem() { Data = array, Offset = 0 });
                }
                SendQueued(false);
            }
            return true;
        } // End of method SendData.

        private void OnIsConnectedChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<bool> e)
        {
            if(!e.NewValue)
            {
                return;
            }
            port0Configured = false;
            port1Configured = false;
        } // End of event handling method.

        private void OnRunlevelChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<Torverex.Devices.ENet.Protocol.ECubeRunlevel> e)
        {
            if(e.OldValue == Torverex.Devices.ENet.Protocol.ECubeRunlevel.Application || e.NewValue != Torverex.Devices.ENet.Protocol.ECubeRunlevel.Application)
            {
                return;
            }
            port0Configured = false;
            port1Configured = false;
        } // End of event handling method.

        private void OnLicenseLevelChanged(object sender, Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<Torverex.Base.Protection.LicenseLevel> e)
        {
            if(e.OldValue >= Torverex.Base.Protection.LicenseLevel.Service || e.NewValue < Torverex.Base.Protection.LicenseLevel.Service)
            {
                return;
            }
            port0Configured = false;
            port1Configured = false;
        } // End of method OnLicenseLevelChanged.

        private void EnsureSerialSettings()
        {
            if(!port0Configured)
            {
                ConfigureSerialPort(true);
            }
            if(!port1Configured)
            {
                ConfigureSerialPort(false);
            }
            return;
        } // End of method EnsureSerialSettings.

        /// <summary>
        /// Configures a remote device regarding serial settings.
        /// </summary>
        /// <param name="isRs485"><c>TRUE</c> if the serial port is RS485, <c>FALSE</c> if RS232</param>
        private void ConfigureSerialPort(bool isRs485)
        {
            Torverex.Devices.Contracts.Internal.Configuration.IBusInterface busInterface = this.Device.FindSoleInterface(isRs485 ? Torverex.Devices.Interfaces.Serial.Topology.SerialRs485MasterBusInterface.Type : Torverex.Devices.Interfaces.Serial.Topology.SerialRs232BusInterface.Type);
            if(busInterface == null)
            {
                return;
            }

            Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl remote;
            if(remoteDevice.MY(out remote, false) != 0)
            {
                return;
            }

            int baud           = (int) busInterface.GetAttributeValue(Torverex.Devices.Interfaces.Serial.Topology.SerialBusInterfaceAttributes.AttributeBaudrate);
            int data           = (int) busInterface.GetAttributeValue(Torverex.Devices.Interfaces.Serial.Topology.SerialBusInterfaceAttributes.AttributeDatabits);
            int stop           = (int) busInterface.GetAttributeValue(Torverex.Devices.Interfaces.Serial.Topology.SerialBusInterfaceAttributes.AttributeStopbits);
            Torverex.Devices.Interfaces.Serial.Topology.SerialParity parity = busInterface.GetAttributeValue(Torverex.Devices.Interfaces.Serial.Topology.SerialBusInterfaceAttributes.AttributeParity);
            if(isRs485) // For MasterBus RS485
            {
                characterTimeNs = 1000000000L * (1 + data + (parity == Torverex.Devices.Interfaces.Serial.Topology.SerialParity.None ? 0 : 1) + stop) / baud;
            }
            remote.K(Torverex.Devices.ENet.Management.ENet2MessageCreator.K((byte)(isRs485 ? 0 : 1), (uint)baud, (byte)data, parity, (byte)stop), null);
            remote.K(Torverex.Devices.ENet.Management.ENet2MessageCreator.K((byte)(isRs485 ? 0 : 1), EWY.CharmRead, 1000, 100), null);
            remoteDevice.MY();
        } // End of method ConfigureSerialPort.

        private void SendQueued(bool a)
        {
            uint b;
            if(a)
            {
                b = port0FreeSpace;
                if(b == 0)
                {
                    return;
                }
                lock(port0Queue)
                {
                    if(port0Queue.Count == 0)
                    {
                        return;
                    }
                    SendItem  item = port0Queue.Peek();
                    if(item.Data.Length - item.Offset <= b)
                    {
                        Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl remote;
                        if(remoteDevice.MY(out remote, false) == 0)
                        {
                            byte[] array = new byte[item.Data.Length - item.Offset];
                            System.Buffer.BlockCopy(item.Data, item.Offset, array, 0, array.Length);
                            if(remote.K(Torverex.Devices.ENet.Management.ENet2MessageCreator.K((byte)0, array), null))
                            {
                                port0Queue.Dequeue();
                            }
                            long watermarkTime = Torverex.Base.Utils.HighResolutionCounter.Microseconds;
                            long wait          = System.Math.Max(7000, characterTimeNs * array.Length / 500);
                            remote.D(Torverex.Devices.ENet.Management.ENet2MessageCreator.K((byte)0, EWY.CharmRead, item.ReceiveWatermark, item.ReceiveTimeout), watermarkTime + wait + 1000, watermarkTime + wait, null);
                            remoteDevice.MY();
                        } // End if interface and link are free
                    } // End if all data can be sent at the same time
                    else
                    {
                        Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl remote;
                        if(remoteDevice.MY(out remote, false) == 0)
                        {
                            byte[] array = new byte[b];
                            System.Buffer.BlockCopy(item.Data, item.Offset, array, 0, array.Length);
                            if(remote.K(Torverex.Devices.ENet.Management.ENet2MessageCreator.K((byte)0, array), null))
                            {
                                item.Offset += (int) b;
                            }
                            long watermarkTime = Torverex.Base.Utils.HighResolutionCounter.Microseconds;
                            long wait          = System.Math.Max(7000, characterTimeNs * array.Length / 500);
                            remote.D(Torverex.Devices.ENet.Management.ENet2MessageCreator.K((byte)0, EWY.CharmRead, 1000, 100), watermarkTime + wait + 1000, watermarkTime + wait, null);
                            remoteDevice.MY();
                        } // End if interface and link are free
                    } // End else we can only sent a few bytes
                }
            } // End if sending on port 0
            else
            {
                b = port1FreeSpace;
                if(b == 0)
                {
                    return;
                }
                lock(port1Queue)
                {
                    if(port1Queue.Count == 0)
                    {
                        return;
                    }
                    SendItem  item = port1Queue.Peek();
                    if(item.Data.Length - item.Offset <= b)
                    {
                        Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl remote;
                        if(remoteDevice.MY(out remote, false) == 0)
                        {
                            byte[] array = new byte[item.Data.Length - item.Offset];
                            System.Buffer.BlockCopy(item.Data, item.Offset, array, 0, array.Length);
                            if(remote.K(Torverex.Devices.ENet.Management.ENet2MessageCreator.K((byte)1, array), null))
                            {
                                port1Queue.Dequeue();
                            }
                            remoteDevice.MY();
                        } // End if interface and link are free
                    } // End if all data can be sent at the same time
                    else
                    {
                        Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl remote;
                        if(remoteDevice.MY(out remote, false) == 0)
                        {
                            byte[] array = new byte[b];
                            System.Buffer.BlockCopy(item.Data, item.Offset, array, 0, array.Length);
                            if(remote.K(Torverex.Devices.ENet.Management.ENet2MessageCreator.K((byte)1, array), null))
                            {
                                item.Offset += (int) b;
                            }
                            remoteDevice.MY();
                        } // End if interface and link are free
                    } // End else we can only sent a few bytes
                }
            } // End else sending on port 1
        } // End of method SendQueued.

        /// <summary>
        /// Handles <see cref="Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs"/> events.
        /// Handles the serial port messages: Buffer size, Watermark reached, Wait time reached and Data received.
        /// </summary>
        private void OnMessageReceived(object sender, Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs e)
        {
            UMD info = e.Message as UMD;
            if(info != null)
            {
                switch(info.ayw)
                {
                    case 0:
                        port0FreeSpace = port0BufferSize = info.D;
                        port0Configured = true;
                        SendQueued(true);
                    break;
                    case 1:
                        port1FreeSpace = port1BufferSize = info.D;
                        port1Configured = true;
                        SendQueued(false);
                    break;
                }
            }
            AMD status = e.Message as AMD;
            if(status != null)
            {
                switch(status.ayw)
                {
                    case 0:
                        switch(status.K)
                        {
                            case VWY.D:
                                port0FreeSpace = port0BufferSize;
                                SendQueued(true);
                                break;
                            case VWY.M:
                                port0FreeSpace = status.azf;
                                SendQueued(true);
                                break;
                        }
                        break;
                    case 1:
                        switch(status.K)
                        {
                            case VWY.D:
                                port1FreeSpace = port1BufferSize;
                                SendQueued(false);
                                break;
                            case VWY.M:
                                port1FreeSpace = status.azf;
                                SendQueued(false);
                                break;
                        }
                        break;
                }
            }
            XMD received = e.Message as XMD;
            if(received != null)
            {
                if(IsLicensed())
                {
                    D(new Torverex.Devices.Contracts.Internal.Interfaces.Serial.SerialDataReceivedEventArgs((int) received.ayw, received.azc, received.azd));
                }
            } // End if data is read from remote device
            TMD cog = e.Message as TMD;
            if(cog != null)
            {
                switch(cog.ayw)
                {
                    case 0:
                        switch(cog.K)
                        {
                            case VWY.D:
                                port0FreeSpace = port0BufferSize;
                                SendQueued(true);
                            break;
                            case VWY.M:
                                port0FreeSpace = cog.aza;
                                SendQueued(true);
                            break;
                        }
                    break;
                    case 1:
                        switch(cog.K)
                        {
                            case VWY.D:
                                port1FreeSpace = port1BufferSize;
                                SendQueued(false);
                            break;
                            case VWY.M:
                                port1FreeSpace = cog.aza;
                                SendQueued(false);
                            break;
                        }
                    break;
                }
            } // End if message was serial cog message
            EnsureSerialSettings();
        }

        private bool IsLicensed()
        {
            return license.LicenseLevel != Torverex.Base.Protection.LicenseLevel.None && license.LicenseLevel != Torverex.Base.Protection.LicenseLevel.Expired;
        }

        private sealed class SendItem
        {
            public byte[] Data;
            public int    Offset;
            public uint   ReceiveTimeout;
            public uint   ReceiveWatermark;
        }
    }
}

namespace A
{
    /// <summary>
    /// Base class for <see cref="Torverex.Devices.Interfaces.Serial.ISerialBus"/> devices backed by
    /// a live ENet interface.
    /// </summary>
    internal abstract class WPY : A.KQY, A.PPY, Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterface, System.IDisposable
    {
        protected WPY(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice a, A.DJD b) : base(a, b)
        {
        } // End of constructor.

        public abstract void Dispose();
    } // End of class WPY.
}
