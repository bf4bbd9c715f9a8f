using System;
using System.Collections.Generic;
using System.Net;
using StreamingAcnBridge;
using Torverex.Devices.Dmx;
using Torverex.Devices.Net;
using Torverex.DistributedData;
using Torverex.Fundamentals.Memory;
using Torverex.Model.Dmx.StreamingAcn;

namespace Torverex.StreamingAcn
{
    /// <summary>
    /// A Streaming ACN universe output by this instance: frames scheduled by the DMX processing are
    /// sent as E1.31 data packets at their timestamp, followed by a synchronization packet when a
    /// sync universe is set.
    /// </summary>
    public sealed class StreamingAcnUniverseImplementation : StreamingAcnUniverse, IDmxOutputDevice, IDisposable
    {
        // The number of ports of a Streaming ACN universe is fixed to 1.
        private const int FixedPortCount = 1;
        private const long SyncTimestampDistance = 3000;

        private readonly DmxFunctionRepository _dmxFunctionRepository;
        private readonly int[] _dmxSendLength;
        private readonly int[] _dmxUniverses;
        private readonly bool[] _isConfiguredAsInput;
        private readonly Unmanaged<SendBuffer> _dataFrame;
        private readonly Unmanaged<SendBuffer> _syncFrame;
        private readonly object _frameLock = new object();
        private byte _sequence;
        private bool _isDisposed;
        private volatile bool _isFramePending;
        private long _frameTimestamp;
        private long _syncTimestamp;

        public StreamingAcnUniverseImplementation(DistributedRepository owner, DmxFunctionRepository dmxFunctionRepository, string type, string identifier)
            : base(owner, type, identifier)
        {
            _dmxFunctionRepository = dmxFunctionRepository;
            _dmxUniverses = new[] { UniverseId };
            _dmxSendLength = new[] { Math.Clamp(DataLength, 0, StreamingAcnPackets.MaxSlots) };
            _isConfiguredAsInput = new[] { IsInput };
            _dataFrame = new Unmanaged<SendBuffer>(1);
            _syncFrame = new Unmanaged<SendBuffer>(1);
        }

        ~StreamingAcnUniverseImplementation()
        {
            Dispose(false);
        }

        internal StreamingAcnUdpPortAdapter Port { get; set; }
        internal uint ResolvedOutputIp { get; set; }

        public int PortCount => FixedPortCount;
        public bool SupportsEpix => false;
        public bool SupportsDmxInput => false;
        public IReadOnlyList<bool> IsEpixEnabled { get; } = new[] { false };
        public IReadOnlyList<bool> IsConfiguredAsDmxInput => _isConfiguredAsInput;
        public IReadOnlyList<int> DmxUniverses => _dmxUniverses;
        public IReadOnlyList<int> DmxSendLength => _dmxSendLength;

        private StreamingAcnUniverseImplementationRepository Repository => (StreamingAcnUniverseImplementationRepository)Owner;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void SendCustomDmxFrame(int port, byte startByte, byte[] data)
        {
            SendCustomDmx(startByte, data);
        }

        /// <summary>
        /// Sends one frame with the given start code at once.
        /// </summary>
        [RemoteInvocable("SendCustomDmx")]
        public override unsafe void SendCustomDmx(byte startByte, byte[] data)
        {
            var port = Port ?? Repository.DefaultPort;
            if (port == null || data == null || !IsValidUniverse(_dmxUniverses[0]))
            {
                return;
            }

            using var message = new Unmanaged<SendBuffer>(1);
            fixed (byte* dataPointer = data)
            {
                message.Item->UsedLength = StreamingAcnPackets.FillData(message.Item->Buffer, Repository.Cid, Repository.SourceName, Repository.Priority, 0,
                    NextSequence(), (ushort)_dmxUniverses[0], startByte, dataPointer, data.Length);
            }
            message.Item->Receiver = new SockAddrIn(new InAddr(DataDestination()), StreamingAcnUniverseImplementationRepository.NetworkPort);
            port.SendMessage(message.Item);
        }

        /// <summary>
        /// Prepares the data packet of the frame, sent by <see cref="ProcessNextTick"/> once its
        /// timestamp (microseconds) is near. A frame not yet sent is replaced by the newer one;
        /// a universe without a DMX credit sends nothing.
        /// </summary>
        public unsafe bool ScheduleNextFrame(byte* data, int[] portDataOffsets, byte[] startBytes, long timestamp, uint frameId)
        {
            if (_isDisposed || _isConfiguredAsInput[0] || !IsValidUniverse(_dmxUniverses[0]) || !Repository.HasCredit(this))
            {
                return false;
            }

            var startCode = startBytes != null && startBytes.Length > 0 ? startBytes[0] : (byte)0;
            lock (_frameLock)
            {
                var syncUniverse = Repository.SyncUniverse;
                _dataFrame.Item->UsedLength = StreamingAcnPackets.FillData(_dataFrame.Item->Buffer, Repository.Cid, Repository.SourceName, Repository.Priority, syncUniverse,
                    NextSequence(), (ushort)_dmxUniverses[0], startCode, data + portDataOffsets[0], _dmxSendLength[0]);
                _dataFrame.Item->Receiver = new SockAddrIn(new InAddr(DataDestination()), StreamingAcnUniverseImplementationRepository.NetworkPort);
                _frameTimestamp = timestamp;
                _syncTimestamp = syncUniverse != 0 ? timestamp + SyncTimestampDistance : 0;
                _isFramePending = true;
            }
            return true;
        }

        /// <summary>
        /// Sends the pending frame when its time has come (500 µs early at most), then the
        /// synchronization packet, once per adapter and sync time for multicast output.
        /// </summary>
        public unsafe void ProcessNextTick(long timestamp)
        {
            var port = Port ?? Repository.DefaultPort;
            if (port == null || _isDisposed)
            {
                return;
            }

            lock (_frameLock)
            {
                if (_isFramePending)
                {
                    if (timestamp <= _frameTimestamp - 500)
                    {
                        return;
                    }
                    port.SendMessageAsync(_dataFrame.Item);
                    _isFramePending = false;
                }

                if (_syncTimestamp == 0 || timestamp <= _syncTimestamp - 500)
                {
                    return;
                }

                var syncUniverse = Repository.SyncUniverse;
                if (syncUniverse != 0 && (ResolvedOutputIp != 0 || _syncTimestamp > port.DeviceInfo.LastSyncTimestamp))
                {
                    _syncFrame.Item->UsedLength = StreamingAcnPackets.FillSync(_syncFrame.Item->Buffer, Repository.Cid, Repository.NextSyncSequence(), syncUniverse);
                    _syncFrame.Item->Receiver = new SockAddrIn(new InAddr(ResolvedOutputIp != 0 ? ResolvedOutputIp : StreamingAcnPackets.MulticastAddress(syncUniverse)),
                        StreamingAcnUniverseImplementationRepository.NetworkPort);
                    port.SendMessageAsync(_syncFrame.Item);
                    if (ResolvedOutputIp == 0)
                    {
                        port.DeviceInfo.LastSyncTimestamp = _syncTimestamp;
                    }
                }
                _syncTimestamp = 0;
            }
        }

        public override string ToString()
        {
            return $"Streaming ACN Universe {UniverseId} for {new IPAddress(DataDestination())}";
        }

        internal static bool IsValidUniverse(int universe) => universe >= 1 && universe <= 63999;

        protected override void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
        {
            if (property == UnicastIpProperty)
            {
                Repository.ResolveUniverseIpAndPort(this);
            }

            if (property == UniverseIdProperty)
            {
                _dmxUniverses[0] = UniverseId;
                _dmxFunctionRepository?.IncrementSetupIndex();
            }

            if (property == DataLengthProperty)
            {
                _dmxSendLength[0] = Math.Clamp(DataLength, 0, StreamingAcnPackets.MaxSlots);
                _dmxFunctionRepository?.IncrementSetupIndex();
            }

            if (property == IsInputProperty)
            {
                _isConfiguredAsInput[0] = IsInput;
                _dmxFunctionRepository?.IncrementSetupIndex();
            }
        }

        protected override void OnReload()
        {
            _dmxUniverses[0] = UniverseId;
            _dmxSendLength[0] = Math.Clamp(DataLength, 0, StreamingAcnPackets.MaxSlots);
            _isConfiguredAsInput[0] = IsInput;
            Repository.ResolveUniverseIpAndPort(this);
            _dmxFunctionRepository?.IncrementSetupIndex();
        }

        /// <summary>
        /// The unicast address when one is resolved, else the multicast group of the universe.
        /// </summary>
        private uint DataDestination() => ResolvedOutputIp != 0 ? ResolvedOutputIp : StreamingAcnPackets.MulticastAddress(_dmxUniverses[0]);

        private byte NextSequence()
        {
            return unchecked(_sequence++);
        }

        private void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            lock (_frameLock)
            {
                _isDisposed = true;
                Port = null;
                _dataFrame.Dispose();
                _syncFrame.Dispose();
            }
        }
    }
}
