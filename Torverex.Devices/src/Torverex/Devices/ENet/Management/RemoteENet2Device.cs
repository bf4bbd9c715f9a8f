/*
 * Base for second-generation remote devices. It holds the connection state, the keep-connected and
 * mute flags, and the receiver endpoint that subclasses drive, and it supplies message sending,
 * frame encryption and event raising. Subclasses implement Disconnect, IsTargetOf and
 * HandleENet2Message and move _currentState through the handshake. HandleTimeout calls Disconnect
 * to end any handshake still in Connecting or WaitChallenge. Dispose clears both flags,
 * disconnects, then disposes the base.
 */
using System;
using System.Net;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    public abstract class RemoteENet2Device : RemoteENetDevice, IRemoteENet2Device
    {
        public event EventHandler<ENet2MessageReceivedEventArgs> ENet2MessageReceived;

        public event EventHandler<ENetDeviceConnectedToChangedEventArgs> ConnectedToChanged;

        protected readonly AgiosElias _securityHelper = new AgiosElias();

        protected bool _keepConnected;

        private bool _isMuted;

        protected readonly object _stateAccess = new object();

        protected IPEndPoint _receiverEndPoint;

        /// <summary>
        /// Volatile so that IsConnected, which reads without the lock, sees the latest state.
        /// </summary>
        protected volatile RemoteENet2DeviceState _currentState;

        protected RemoteENet2Device(
           LocalENet2Device localDevice,
           ENetDeviceInfo deviceInfo,
           DeviceConfiguration deviceConfiguration,
           Int32 timeToLive = 20)
           : base (localDevice, deviceInfo.DeviceName, deviceInfo.DeviceTypeSender, deviceInfo.AddressMacSender.PhysicalAddress,
                  deviceInfo.AddressIpSender.ManagedAddress, timeToLive)
        {
            this._deviceConfiguration = deviceConfiguration;
        }

        public override void Dispose ()
        {
            // The flags are cleared before Disconnect runs, so the device is neither kept
            // connected nor left muted after disposal.
            this._keepConnected = false;
            this._isMuted = false;

            this.Disconnect ();
            base.Dispose ();
        }


        public sealed override void ForceDispose ()  
        {
            DiscoveryDevice.ForceDispose (this);
        }
       
        public override IDeviceConfiguration DeviceConfiguration => 
           this._deviceConfiguration;

        public sealed override bool IsConnected =>
            this._currentState == RemoteENet2DeviceState.Connected;

        public sealed override bool KeepConnected
        {
            get =>              
                this._keepConnected;
                

            set
            {
                lock (this._stateAccess)
                {
                    if (this._keepConnected != value)
                    {
                        // Disconnect runs only when KeepConnected turns off. Turning it on does
                        // not connect here; a subclass starts the connection later.
                        if (this._keepConnected)
                            this.Disconnect ();

                        this._keepConnected = value;
                    }
                }
            }
        }

        public sealed override bool IsMuted
        {
            get =>
                this._isMuted;
                
            set
            {
                lock (this._stateAccess)
                {
                    if (this._isMuted != value)
                    {
                        this._isMuted = value;

                        // Unmuting does nothing here, unlike muting, which disconnects.
                        if (this._isMuted)
                            this.Disconnect();
                    }
                }
            }
        }

        public virtual Boolean SendMessage(IENet2Message msg, IPEndPoint alternativeTarget = null)
        {
            try
            {               
                // The target defaults to _receiverEndPoint. Any exception from the port is
                // swallowed and reported as false.
                DiscoveryDevice.Port.SendMessage (msg, alternativeTarget ?? this._receiverEndPoint, 0U, 0, 1);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public UInt32 EncryptFrameData(Byte[] src, Byte[] dst)
        {
            // Each call draws a new frame key and returns it so the caller can send it with the
            // frame; the two methods differ only in which helper encryption they call.
            UInt32 key = this._securityHelper.NewFrameKey ();
            this._securityHelper.EncryptFrame (src, dst, key);

            return key;
        }

        public UInt32 EncryptFrameDataNew(Byte[] src, Byte[] dst)
        {
            UInt32 key = this._securityHelper.NewFrameKey ();
            this._securityHelper.EncryptFrameNew (src, dst, key);

            return key;
        }

        protected sealed override void HandleTimeout ()
        {
            lock (this._stateAccess)
            {
                RemoteENet2DeviceState state = this._currentState;

                // A timeout in Disconnected or Connected is ignored. Disconnect takes _stateAccess
                // again, which C# locks allow on the same thread.
                if (state != RemoteENet2DeviceState.Connecting && state != RemoteENet2DeviceState.WaitChallenge)
                    return;

                this.Disconnect ();
            }
        }

        protected void FireENet2MessageReceived(IENet2Message message)
        {
            // The handler is copied to a local so that a subscriber leaving between the null check
            // and the call cannot cause a null invocation.
            EventHandler<ENet2MessageReceivedEventArgs> enetMessageReceived = this.ENet2MessageReceived;

            if (enetMessageReceived == null)
                return;

            // The arguments carry the device's current IpAddress along with the message.
            enetMessageReceived (this, new ENet2MessageReceivedEventArgs (message, this.IpAddress));
        }

        protected void FireDeviceConnectedToChanged(ENetDeviceConnectedToChangedEventArgs e)
        {
            EventHandler<ENetDeviceConnectedToChangedEventArgs> connectedTo = this.ConnectedToChanged;

            if (connectedTo == null)
                return;

            connectedTo (this, e);
        }

        protected abstract void Disconnect ();

        public abstract bool IsTargetOf (ENetDeviceInfo message);

        public abstract void HandleENet2Message (IENet2Message message);

        private readonly IDeviceConfiguration _deviceConfiguration;
    }
}
