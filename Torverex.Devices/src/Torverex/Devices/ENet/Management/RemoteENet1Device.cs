/*
 * Manages a first-generation remote device. It runs a UDP connect handshake, tracks the connection
 * state under _stateLock, and, once connected, sends scrambled 512-byte DMX frames. Connect
 * creates a session key and sends a request whose seed determines the expected static key.
 * HandleTimeout resends the request every 1000 ms while Connecting, and a Response carrying the
 * matching static key moves the state to Connected. Status messages refresh the configuration,
 * raise the button event and reconnect when KeepConnected is set. Configuration changes flow back
 * into Name, IpAddress and the target endpoint.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Utils;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
namespace Torverex.Devices.ENet.Management
{
    public sealed class RemoteENet1Device : RemoteENetDevice, IRemoteENet1Device
    {
        /// <summary>
        /// The last base argument, 30, fills the same slot that RemoteENet2Device fills with its
        /// timeToLive.
        /// </summary>
        public RemoteENet1Device(
           LocalENet2Device owner,
           string name,
           ENetDeviceType type,
           PhysicalAddress mac,
          StringPropertyDescriptor nameProperty,
           IPAddress ip = null )
           : base (owner, name, type, mac, ip, 30)
        {
            this._owner = owner;
            this._fileName = name;
            this._configuration = new ENet1DeviceConfiguration (name, type, mac, ip, nameProperty);
            // This must run before anything is sent, because SendConnectRequest and ScheduleDmx
            // both target _endPoint.
            this.UpdateEndPoint ();
            this._configuration.Changed += new EventHandler<ValueEventArgs<PropertyDescriptorBase>> (this.OnConfigurationChanged);
        }

        public override void ForceDispose()
        {
            DiscoveryDevice.ForceDispose (this);
        }

        public override bool IsConnected =>
            this._state == ConnectionState.Connected;

        public override bool KeepConnected
        {
            get =>
               this._keepConnected;

            set
            {
                // Only a change acts. Setting true calls Connect, which does nothing unless the
                // state is Disconnected; setting false calls Disconnect.
                if (this._keepConnected != value)
                {
                    this._keepConnected = value;

                    if (this._keepConnected)
                         this.Connect ();
                    else this.Disconnect ();
                }
            }
        }

        public override bool IsMuted
        {
            get =>
               this._isMuted;

            set
            {
                // Muting disconnects and unmuting connects, whatever KeepConnected is.
                if (this._isMuted != value)
                {
                    this._isMuted = value;

                    if (this._isMuted)
                         this.Disconnect ();
                    else this.Connect ();
                }
            }
        }

        public override IDeviceConfiguration DeviceConfiguration =>
           this._configuration;

        public void Connect ()
        {
            lock (this._stateLock)
            {
                // Only a Disconnected device starts a handshake, so a repeated call while
                // Connecting or Connected does not restart it.
                if (this._state == ConnectionState.Disconnected)
                {
                    this._state = ConnectionState.Connecting;
                    // A fresh session key for each attempt. The request sends it to the device,
                    // and ScheduleDmx later combines it with every frame key.
                    this._sessionKey = this.NextRandom ();
                    this.SendConnectRequest ();
                    // HandleTimeout resends the request every 1000 ms until a matching Response or
                    // Disconnect takes the state out of Connecting.
                    this.SetTimeout (1000);
                }
            }
        }

        public void Disconnect ()
        {
            ConnectionState previousState;

            lock (this._stateLock)
            {
                // The state changes under the lock, but the event is raised after the lock is
                // released. Nothing is sent to the device.
                previousState = this._state;
                this._state = ConnectionState.Disconnected;
            }

            // Leaving Connecting raises no event; only a device that was Connected reports the
            // change.
            if (previousState == ConnectionState.Connected)
                 this.OnIsConnectedChanged (new ValueChangedEventArgs<Boolean>(true, false));
        }

        public void ScheduleDmx (
           Int32 universe,
           Byte startByte,
           Byte[] data,
           Int64 earliest,
           Int64 deadline,
           Byte frameId)
        {
            // While the device is not Connected, frames are dropped without notice.
            if (this._state == ConnectionState.Connected)
            {
                // Short data is copied into the reused _paddedData buffer and zero-filled, because
                // EncryptFrame always reads 512 bytes. For example, 100 bytes become bytes 0–99
                // followed by 412 zeros.
                if (data.Length < 512)
                {
                    for (Int32 i = 0; i < data.Length; ++i)
                        this._paddedData[i] = data[i];
                    for (Int32 i = data.Length; i < 512; ++i)
                        this._paddedData[i] = 0;
                    data = this._paddedData;
                }

                // A per-frame key is sent in the clear in FrameKey. The receiver combines it with the
                // session key, so the rotation differs for every frame.
                UInt32 frameKey = this.NextRandom ();
                // The scramble key is the session key XORed with the frame key, so the device can
                // rebuild it from the FrameKey field.
                RemoteENet1Device.EncryptFrame (data, this._encryptedData, this._sessionKey ^ frameKey);

                // Uses the same Magic value as the connect request. CommandCode 10 marks a frame,
                // and the scrambled buffer is passed as the payload.
                A.ENet1CommandDatagram datagram = new A.ENet1CommandDatagram ();
                datagram.Magic = 1280656217U;
                datagram.Universe = (UInt32) universe;
                datagram.CommandCode = 10;
                datagram.FrameKey = frameKey;
                datagram.FrameId = frameId;
                datagram.StartByte = startByte;

                IValueBuffer<Byte> valueBuffer = ((ENetPort) this.DiscoveryDevice.Port).GetBuffer ();
                datagram.WriteTo (valueBuffer, this._encryptedData);

                // Frames are scheduled between earliest and deadline, while the connect request is
                // sent at once.
                this.DiscoveryDevice.Port.ScheduleMessage (valueBuffer, deadline, earliest, this._endPoint, false);
            }
        }

        /// <summary>
        /// Notification toggling has no effect for this device type.
        /// </summary>
        public override void SetEnableDeviceNotification (Boolean enable)
        {
        }

        public override Boolean ResetDevice () =>
           false;

        /// <summary>
        /// Only run level Application is accepted, and nothing is sent to the device for it.
        /// </summary>
        public override Boolean SetRunlevel (ENetRunlevel runlevel) =>
           runlevel == ENetRunlevel.Application;

        protected override void HandleTimeout ()
        {
            lock (this._stateLock)
            {
                // A timeout that fires after a Response arrived or after Disconnect does nothing,
                // which ends the retry loop.
                if (this._state != ConnectionState.Connecting)
                    return;

                this.SendConnectRequest ();
                this.SetTimeout (1000);
            }
        }

        internal void OnDatagramReceived (ENet1Message message, IPAddress address)
        {
            switch (message.EventID)
            {
                // Status messages are handled in every connection state.
                case ENet1Message.ENet1EventID.None:
                     this.HandleStatusMessage (message, address);
                     break;

                case ENet1Message.ENet1EventID.Response:
                    // Only a Response echoing the static key stored by the latest
                    // SendConnectRequest counts.
                    if (message.static_key == this._staticKey)
                    {
                        Boolean connected = false;

                        lock (this._stateLock)
                        {
                            // A matching Response that arrives while not Connecting changes
                            // nothing.
                            if (this._state == ConnectionState.Connecting)
                            {
                                this._state = ConnectionState.Connected;
                                connected = true;
                            }
                        }

                        if (connected)
                            this.OnIsConnectedChanged (new ValueChangedEventArgs<Boolean>(false, true));
                    }

                    break;
            }
        }

        /// <summary>
        /// Copies count bytes, XORing each with a mask that counts down from count and is cut to
        /// its low byte. For count 3 the masks are 3, 2, 1; for count 300 the first mask acts as
        /// 44.
        /// </summary>
        private static void XorCopy (Byte[] source, Int32 sourceOffset, Byte[] target, Int32 targetOffset, Int32 count)
        {
            Int32 mask = count;

            for (Int32 i = 0; i < count; ++i)
                target[targetOffset + i] = (Byte) (source[sourceOffset + i] ^ mask--);
        }

        /// <summary>
        /// Rotates the frame left by key mod 512 while XORing. Key 0x205 gives offset 5: source
        /// 5–511 go to target 0–506 with masks 507 down to 1, then source 0–4 go to target 507–511
        /// with masks 5 down to 1.
        /// </summary>
        private static void EncryptFrame (Byte[] source, Byte[] target, UInt32 key)
        {
            Int32 offset = (Int32) (key & 511U);
            Int32 remaining = 512 - offset;

            RemoteENet1Device.XorCopy (source, offset, target, 0, remaining);
            RemoteENet1Device.XorCopy (source, 0, target, remaining, offset);
        }

        private void SendConnectRequest ()
        {
            UInt32 seed = this.NextRandom ();
            // Unsigned wrapping arithmetic, masked to 0–31 so it always indexes the 32-entry
            // table. Seed 2: 2*13 = 26, 26 % 30 = 26, 2+1+26 = 29, giving index 29.
            UInt32 index = (seed + 1U + seed * 13U % 30U) & 31U;

            A.ENet1CommandDatagram datagram = new A.ENet1CommandDatagram ();
            datagram.Magic = 1280656217U;
            datagram.RequestCode = 21U;
            datagram.Seed = seed;
            datagram.SessionKey = this._sessionKey;

            // Every send overwrites _staticKey, so responses and status messages are compared
            // against the most recent request only.
            this._staticKey = seed ^ RemoteENet1Device.StaticKeyTable[(Int32) index];

            IValueBuffer<Byte> valueBuffer = ((ENetPort) this._owner.Port).GetBuffer();
            
            // A connect request carries no frame payload.
            datagram.WriteTo (valueBuffer, null);

            this._owner.Port.SendMessage (valueBuffer, this._endPoint, false);
        }

        private UInt32 NextRandom ()
        {
            Byte[] bytes = new Byte[4];
            this._random.GetBytes (bytes);

            // Clearing the top bit keeps values in 0 to 0x7FFFFFFF, so session keys, frame keys
            // and their XOR all have bit 31 clear.
            return BitConverter.ToUInt32 (bytes, 0) & 0x7FFFFFFFU;
        }

        private void UpdateEndPoint ()
        {
            // The endpoint is rebuilt only when the address changed; the port is always 31773.
            if (this._endPoint == null ||
                !this._endPoint.Address.Equals (IpAddress))
                this._endPoint = new IPEndPoint (this.IpAddress, 31773);
        }

        private void UpdateConfiguration (String fileName, ENet1Message message, IPAddress address)
        {
            // Locks the same object as OnConfigurationChanged, so a status update and a readback
            // of name and address do not interleave.
            lock (this._configuration)
                this._configuration.UpdateFromStatus (fileName, message, address);
        }

        private void OnConfigurationChanged (Object sender, EventArgs e)
        {
            lock (this._configuration)
            {
                this.Name = this._configuration.GetPropertyValue<String> (
                   DeviceConfiguration.NameProperty);

                this.IpAddress = this._configuration.GetPropertyValue<IPAddress> (ENet1DeviceConfiguration.IpAddressProperty);
            }

            // Runs outside the lock and picks up an IpAddress change.
            this.UpdateEndPoint ();
        }

        private void HandleStatusMessage (ENet1Message message, IPAddress address)
        {
            // Any status message counts as a sign of life.
            this.ResetKeepAlive ();

            String filename = message.FileName;

            // A filename equal to a fixed prefix plus the stored name marks a button press. The
            // event fires once and stays suppressed until a status message with a different
            // filename clears _buttonPressed.
            if (filename == A.LFD.K(43321) + this._fileName)
            {
                this.UpdateConfiguration (this._fileName, message, address);

                if (!this._buttonPressed)
                {
                    this._buttonPressed = true;
                    this.FireNotificationButtonPressed ();
                }
            }

            else
            {
                // Any other filename becomes the stored name and re-arms the button event.
                this._buttonPressed = false;
                this._fileName = filename;

                this.UpdateConfiguration (filename, message, address);
            }

            // If the static key didn't match, then we resend our request
            if (message.static_key != this._staticKey)
            {
                this.SendConnectRequest ();
                this.SetTimeout (1000);
            }

            lock (this._stateLock)
            {
                // Connect takes _stateLock again, which C# locks allow on the same thread.
                if (this._keepConnected && this._state == ConnectionState.Disconnected && !this.IsMuted)
                    this.Connect ();
            }
        }

        private readonly LocalENet2Device _owner;
        private readonly Object _stateLock = new Object();
        private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();
        /// <summary>
        /// Reused by every ScheduleDmx call for padding.
        /// </summary>
        private readonly Byte[] _paddedData = new Byte[512];
        private readonly Byte[] _encryptedData = new Byte[512];
        private ENet1DeviceConfiguration _configuration;
        /// <summary>
        /// Starts as Disconnected, the enum's first member.
        /// </summary>
        private RemoteENet1Device.ConnectionState _state;
        private Boolean _keepConnected;
        private UInt32 _sessionKey;
        private UInt32 _staticKey;
        private IPEndPoint _endPoint;
        private String _fileName;
        private Boolean _buttonPressed;
        private Boolean _isMuted;

        private static readonly UInt32[] StaticKeyTable = 
                  {0x00000000,0x00000000,0x00000000,0x00000000,
                   0x00000000,0x00000000,0x00000000,0x00000000,
                   0x00000000,0x00000000,0x00000000,0x00000000,
                   0x00000000,0x00000000,0x00000000,0x00000000,
                   0x00000000,0x00000000,0x00000000,0x00000000,
                   0x00000000,0x00000000,0x00000000,0x00000000,
                   0x00000000,0x00000000,0x00000000,0x00000000,
                   0x00000000,0x00000000,0x00000000,0x00000000};

        private enum ConnectionState { Disconnected, Connecting, Connected };
    }
}
