/*
 * Simulates a Sympl device on ENet2, answering discovery, session setup, keep-alive, disconnect
 * and file-upload messages. OnENet2MsgReceived picks a branch by message type and passes any type
 * it does not handle to the base class. Handshake state lives in public fields: session initiation
 * fills the session id parts, both challenges, both keys and a random encrypter sequence number.
 * The later set-connection message reuses KeySlave and EncrypterSequenceNumber, so initiation has
 * to come first. File uploads run start, data, finish against CurrentFileUploadItem, and each step
 * checks the connection and the item's state before it acts.
 */
namespace Torverex.Devices.ENet.Management
{
    public class SimulatorSymplDevice : SimulatorENet2Device
    {
        private A.RWY _cryptoMethod;

        private readonly Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType _symplHardwareType;

        /// <summary>
        /// One generator per device, shared by every NextRandomValue call.
        /// </summary>
        private readonly System.Security.Cryptography.RandomNumberGenerator _random = System.Security.Cryptography.RandomNumberGenerator.Create();

        public uint SessionKey;

        public uint SessionIdPublicPart;

        public uint SessionIdPrivatePart;

        public uint KeyMaster;

        public uint KeySlave;

        public uint SequenceNumber;

        public uint ResponseSequenceNumber;

        public uint DeviceIdMaster;

        public uint DeviceIdSlave;

        /// <summary>
        /// Challenge from the initiating side, copied from the session initiation message.
        /// </summary>
        public uint Challenge1;

        /// <summary>
        /// Generated here during session initiation and returned in the reply.
        /// </summary>
        public uint Challenge2;

        /// <summary>
        /// Random base picked at session initiation; set-connection derives the session key from
        /// this value plus one.
        /// </summary>
        public uint EncrypterSequenceNumber;

        private readonly System.Guid _hardwareUniqueId;

        public System.Guid HardwareUniqueId => _hardwareUniqueId;

        internal A.RWY ECubeCryptoMethod
        {
            get
            {
                return _cryptoMethod;
            }

            private set
            {
                _cryptoMethod = value;
            }
        }

        internal Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType SymplHardwareType => _symplHardwareType;

        protected SimulatorSymplDevice(string deviceName, string networkDescription, System.Net.NetworkInformation.PhysicalAddress physicalAddress,
            System.Net.IPAddress ipAddress, System.Net.IPAddress ipSubNetMask, Torverex.Devices.ENet.Protocol.VersionNo softwareVersion,
            Torverex.Devices.ENet.Protocol.VersionNo hardwareVersion,
            Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType symplHardwareType) :
            base(deviceName, networkDescription, physicalAddress, ipAddress, ipSubNetMask,
                Torverex.Devices.Contracts.Internal.Enet.Protocol.ENetDeviceType.SymplDevice,
                softwareVersion, hardwareVersion)
        {
            // Starting crypto method, replaced by the one that a session initiation message
            // carries.
            ECubeCryptoMethod = A.RWY.K;

            _symplHardwareType = symplHardwareType;

            ResponseSequenceNumber = 0;

            // Computed once from constructor inputs, so the id stays fixed for this device across
            // sessions.
            _hardwareUniqueId = CreateECubeHardwareGuid(hardwareVersion.Build, (ushort)symplHardwareType,
                    physicalAddress);
        }

        /// <summary>
        /// Builds a GUID whose first part is 0, followed by the hardware build, the hardware type
        /// and up to six MAC bytes. The last two of the eight trailing bytes stay 0, as do any MAC
        /// bytes that a shorter address lacks. Example: build 3, type 7, MAC 00-11-22-33-44-55
        /// gives 00000000-0003-0007-0011-223344550000. The casts to short keep the bit pattern, so
        /// a build above 32767 still fits.
        /// </summary>
        public static System.Guid CreateECubeHardwareGuid(ushort hardwareVersionBuild, ushort hardwareType,
            System.Net.NetworkInformation.PhysicalAddress macAddress)
        {
            byte[] a = new byte[8];
            byte[] addressBytes = macAddress.GetAddressBytes();
            for (int i = 0; i < 6 && i < addressBytes.Length; i++)
            {
                a[i] = addressBytes[i];
            }

            return new System.Guid(0, (short)hardwareVersionBuild, (short)hardwareType, a);
        }

        private uint NextRandomValue()
        {
            byte[] bytes = new byte[4];
            _random.GetBytes(bytes);
            // Masking clears the top bit, so results lie in 0..2147483647; raw bytes that read as
            // 0xFFFFFFFF yield 0x7FFFFFFF.
            return System.BitConverter.ToUInt32(bytes, 0) & 0x7FFFFFFF;
        }

        public override void RefreshConnectionExpirationTime()
        {
            // Moves the expiry to the current microsecond counter plus ConnectionTimeoutInMs, and
            // does nothing while not connected.
            if (IsConnected())
            {
                ConnectionExpirationTimeInMicros = Torverex.Base.Utils.TimeUtils.AddMilliSecondsToMicros(Torverex.Base.Utils.HighResolutionCounter.Microseconds,
                        ConnectionTimeoutInMs);
            }
        }

        protected override void OnENet2MsgReceived(Torverex.Devices.Contracts.Internal.Enet.Protocol.IENet2Message msg, System.Net.IPAddress senderIp)
        {
            var whoIsThereMsg = msg as Torverex.Devices.ENet.Protocol.ENetDeviceInfoWhoIsThere;
            if (whoIsThereMsg != null)
            {
                var responseMsg = SimulatorENet2MessageCreator.K(this, Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType.C,
                        Torverex.Devices.ENet.Protocol.ENetRoutingMode.Direct, Torverex.Devices.ENet.Protocol.ENetPasswordType.None,
                        Torverex.Devices.ENet.Protocol.ENetPasswordType.None, Torverex.Devices.ENet.Protocol.ENetDeviceGroup.All,
                        Torverex.Devices.ENet.Protocol.ENetNetworkArea.Local, (ushort)9, 0,
                        0, Torverex.Devices.ENet.Protocol.ECubeRunlevel.RunlevelOne);

                // The reply is not sent here. It is stored with a due time of now plus a delay
                // derived from this port's MAC and the delay the request asks for, and a later
                // request overwrites an earlier pending reply.
                var responseTimeInMs = CalcWhoIsThereResponseTimeMs(Port.PhysicalAddress, whoIsThereMsg.ResponseDelayTime);
                _nextWhoIsThereResponseMsg = new AddressedENet2Message(
                        Torverex.Base.Utils.TimeUtils.AddMilliSecondsToMicros(Torverex.Base.Utils.HighResolutionCounter.Microseconds,
                            (long)responseTimeInMs), responseMsg,
                        new System.Net.IPEndPoint(whoIsThereMsg.AddressIpSender.ManagedAddress, whoIsThereMsg.AnswerToSocketPort));
            }
            else if (msg is A.OYD sessionInitiationMsg)
            {
                // Accepts a new session only when not connected, or when the recorded peer address
                // equals this port's own address.
                if (ConnectedToIpAddress.Equals(Port.IpAddress) || !IsConnected())
                {
                    SessionIdPublicPart = sessionInitiationMsg.K.K;
                    SessionIdPrivatePart = sessionInitiationMsg.K.D;
                    ECubeCryptoMethod = sessionInitiationMsg.avs;
                    Challenge1 = sessionInitiationMsg.D;
                    Challenge2 = NextRandomValue();
                    DeviceIdSlave = sessionInitiationMsg.avr;
                    DeviceIdMaster = 0;

                    // Each key combines both session id parts with one challenge: KeySlave with
                    // the requester's, KeyMaster with the one just generated, which is why
                    // Challenge2 is set first.
                    KeySlave = Torverex.Devices.ENet.Protocol.AgiosElias.K(SessionIdPublicPart, SessionIdPrivatePart, Challenge1);
                    KeyMaster = Torverex.Devices.ENet.Protocol.AgiosElias.K(SessionIdPublicPart, SessionIdPrivatePart, Challenge2);

                    // The session key depends on this fresh random value and on KeySlave, so it
                    // has to follow the key calculation.
                    EncrypterSequenceNumber = NextRandomValue();
                    SessionKey = Torverex.Devices.ENet.Protocol.AgiosElias.D(EncrypterSequenceNumber, KeySlave);

                    // The reply carries Challenge2, crypto method A.RWY.D and the encrypter
                    // sequence number, and it goes to the sender's address on its answer port.
                    var responseMsg = SimulatorENet2MessageCreator.K(this, Challenge2,
                            A.RWY.D, EncrypterSequenceNumber);

                    SendMessage(responseMsg, new System.Net.IPEndPoint(sessionInitiationMsg.AddressIpSender.ManagedAddress,
                            sessionInitiationMsg.AnswerToSocketPort), 0, 0, 1);
                }
            }
            else if (msg is A.MYD setConnectionMsg)
            {
                // The timeout is stored before the refresh because the refresh reads it.
                ConnectionTimeoutInMs = setConnectionMsg.K;
                RefreshConnectionExpirationTime();
                // Rebuilt from copied bytes, so the stored peer address and MAC are separate
                // instances from the message's own objects.
                ConnectedToIpAddress = new System.Net.IPAddress(setConnectionMsg.AddressIpSender.ManagedAddress.GetAddressBytes());
                ConnectedToMac = new System.Net.NetworkInformation.PhysicalAddress(setConnectionMsg.AddressMacSender.PhysicalAddress.GetAddressBytes());
                ConnectedToPort = setConnectionMsg.AnswerToSocketPort;

                // Uses EncrypterSequenceNumber + 1, the same value placed in the reply, with the
                // KeySlave from session initiation; without a prior initiation both still hold
                // whatever they held before.
                SessionKey = Torverex.Devices.ENet.Protocol.AgiosElias.D(EncrypterSequenceNumber + 1, KeySlave);

                var responseMsg = SimulatorENet2MessageCreator.K(this, 30000u,
                        EncrypterSequenceNumber + 1);
                // Drops any discovery reply still waiting, now that a connection is set.
                _nextWhoIsThereResponseMsg = null;

                SendMessage(responseMsg, new System.Net.IPEndPoint(setConnectionMsg.AddressIpSender.ManagedAddress,
                        setConnectionMsg.AnswerToSocketPort), 0, 0, 1);

                // Reset after the reply is sent, so numbering restarts for this connection.
                SequenceNumber = 0;
            }
            else if (msg is A.DYD)
            {
                ResetConnection();
            }
            else if (msg is A.SYD)
            {
                // keep connection up
                if (IsConnected())
                {
                    RefreshConnectionExpirationTime();
                }

            }
            else if (msg is A.QDD startFileUpload)
            {
                // start file upload
                if (IsConnected())
                {
                    // The name field must hold a zero byte; the bytes before it are read as ASCII,
                    // so a field starting 'a', '.', 'b', 0 gives the name "a.b".
                    int ii1 = System.Array.IndexOf(startFileUpload.axl, (byte)0);

                    string fileName = System.Text.Encoding.ASCII.GetString(startFileUpload.axl, 0, ii1);

                    CurrentFileUploadItem = new Torverex.Devices.Interfaces.Protocols.ENet.Management.FileUploadItem(fileName, 1024);
                    // Indexer assignment replaces any earlier upload registered under the same
                    // name.
                    FileUploads[fileName] = CurrentFileUploadItem;
                    var responseMsg = SimulatorENet2MessageCreator.K(this, (uint)CurrentFileUploadItem.MaxDataFrameSize,
                            CurrentFileUploadItem.TransferSequenceNo,
                            A.XDD.K, startFileUpload.SequenceNumber);
                    if (ConnectedToIpAddress != null)
                    {
                        // Answers the address the message came from rather than the stored peer
                        // address, on the port the message names.
                        SendMessage(responseMsg, new System.Net.IPEndPoint(senderIp,
                                startFileUpload.AnswerToSocketPort), 0, 0, 1);
                    }
                }
            }
            else if (msg is A.KMD belFileUploadMsg)
            {
                // next file upload data
                if (IsConnected() &&
                    CurrentFileUploadItem != null &&
                    (CurrentFileUploadItem.State == Torverex.Devices.Interfaces.Protocols.ENet.Management.FileUploadItem.FileUploadStates.Open ||
                     CurrentFileUploadItem.State == Torverex.Devices.Interfaces.Protocols.ENet.Management.FileUploadItem.FileUploadStates.FileWrite))
                {
                    // Data is accepted in the Open or FileWrite state; a chunk that arrives with
                    // no current item, or in any other state, gets no reply.
                    CurrentFileUploadItem.WriteData(belFileUploadMsg.axr, belFileUploadMsg.K);

                    var responseMsg = SimulatorENet2MessageCreator.K(this,
                        CurrentFileUploadItem.TransferSequenceNo, A.XDD.K,
                        belFileUploadMsg.SequenceNumber);

                    if (ConnectedToIpAddress != null)
                    {
                        SendMessage(responseMsg, new System.Net.IPEndPoint(senderIp,
                                belFileUploadMsg.AnswerToSocketPort), 0, 0, 1);
                    }
                }
            }
            else if (msg is A.HDD finishFileUpload)
            {
                // finish upload
                if (IsConnected() &&
                    CurrentFileUploadItem != null &&
                    CurrentFileUploadItem.State == Torverex.Devices.Interfaces.Protocols.ENet.Management.FileUploadItem.FileUploadStates.FileWrite)
                {
                    // Finishing needs the FileWrite state, which is stricter than the data step,
                    // since that step also accepts Open.
                    CurrentFileUploadItem.EndOfFile();

                    // The message's D, read through its A.UDD type, is compared with
                    // TransferSequenceNo after EndOfFile: equal values answer A.XDD.D and others
                    // A.XDD.M, so 5 against 5 gives D and 4 against 5 gives M. The message's K and
                    // D are echoed back.
                    var responseMsg = SimulatorENet2MessageCreator.K(this,
                        CurrentFileUploadItem.TransferSequenceNo,
                        (((A.UDD)finishFileUpload).D == CurrentFileUploadItem.TransferSequenceNo) ? A.XDD.D : A.XDD.M,
                        finishFileUpload.SequenceNumber, finishFileUpload.K, finishFileUpload.D);
                    if (ConnectedToIpAddress != null)
                    {
                        SendMessage(responseMsg, new System.Net.IPEndPoint(senderIp,
                                finishFileUpload.AnswerToSocketPort), 0, 0, 1);
                    }
                }
            }
            else
            {
                // Message types not matched above go to the base class.
                base.OnENet2MsgReceived(msg, senderIp);
            }
        }

    }
}
