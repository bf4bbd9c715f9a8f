/*
 * Sends one ArtNet universe's output from DmxFrameData slots chained through Next. Each
 * ProcessNextTick starts at _nextBufferToSend and sends a slot's DMX packet once its time is
 * close. When sync is enabled, it then sends one sync packet per sync timestamp per adapter.
 * Property updates and reloads copy the distributed properties into the single-entry arrays
 * exposed through IDmxOutputDevice, and ask the owning repository to update DMX input permission
 * and re-resolve the output address. Dispose frees the unmanaged sync frame and slot buffers.
 */
using Torverex.ArtNet.Protocol;
using Torverex.Devices;
using Torverex.Devices.Dmx;
using Torverex.Devices.Net;
using Torverex.DistributedData;
using Torverex.Fundamentals.Memory;
using Torverex.Model.Dmx.ArtNet;
using System.Net;
using System.Threading;

namespace Torverex.ArtNet;

public sealed partial class ArtNetUniverseImplementation : ArtNetUniverse, IDmxOutputDevice
{
    // The number of ports of an ArtNet universe is fixed to 1.
    private const int FixedPortCount = 1;

    private const int RingBufferSize = 120;

    private const long MinimumFrameTime = 16666L;
    private const long SyncTimestampDistance = 3000;

    private readonly DmxFrameData[] _dmxBuffers;
    private readonly DmxFunctionRepository? _dmxFunctionRepository;
    private readonly int[] _dmxSendLength;
    private readonly int[] _dmxUniverses;
    private readonly bool[] _isConfiguredAsInput;
    /// <summary>
    /// A single sync packet is reused for every sync. Its receiver is rewritten before each send
    /// because the port can differ between ticks.
    /// </summary>
    private readonly Unmanaged<SendBuffer> _syncFrame;
    private long _currentTimetamp;
    private bool _isDisposed;
    private volatile bool _isFrameScheduling;
    private long _lastTimestamp;
    private DmxFrameData _nextBufferToFill;
    private DmxFrameData _nextBufferToSend;

    /// <summary>
    /// Static and shared by every universe. The service sets it on each rescan, and any universe
    /// without its own Port sends through it.
    /// </summary>
    internal static ArtNetPort? DefaultPort { get; set; }
    internal ArtNetPort? Port { get; set; }
    internal static bool SendDmxSync { get; set; } = true;
    internal static bool UseOptimizedTiming { get; set; }
    internal static bool ForceDmxBroadcast { get; set; }
    internal bool HasCredit { get; set; } = true;
    internal uint ResolvedOutputIp { get; set; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public int PortCount => FixedPortCount;
    public bool SupportsEpix => false;
    public bool SupportsDmxInput => true;
    public IReadOnlyList<bool> IsEpixEnabled { get; } = new []{ false };
    public IReadOnlyList<bool> IsConfiguredAsDmxInput => _isConfiguredAsInput;
    public IReadOnlyList<int> DmxUniverses => _dmxUniverses;
    public IReadOnlyList<int> DmxSendLength => _dmxSendLength;

    public void SendCustomDmxFrame(int port, byte startByte, byte[] data)
    {
        SendCustomDmx(startByte, data);
    }

    /// <summary>
    /// Sends at most one data packet per call. A slot whose sync has just been sent is consumed and
    /// the loop moves on in the same call; every other path stops the loop. A send is due once
    /// timestamp exceeds the target minus 500: with Timestamp 10000, a tick at 9600 sends and a
    /// tick at 9400 waits.
    /// </summary>
    public unsafe void ProcessNextTick(long timestamp)
    {
        _currentTimetamp = timestamp;

        // A universe's own port wins. With no own port and no default, nothing is sent and the
        // slots stay as they are.
        var port = Port ?? DefaultPort;
        if (port == null) return;

        while (_nextBufferToSend.IsReadyToSend)
        {
            if (_nextBufferToSend.DataSent)
            {
                // LastSyncTimestamp lives on the shared adapter info. When several universes on
                // one adapter wait for the same sync timestamp, only the first to reach it sends
                // the sync and the others just advance.
                if (!SendDmxSync || _nextBufferToSend.SyncTimestamp <= port.AdapterInfo.LastSyncTimestamp)
                {
                    _nextBufferToSend.IsReadyToSend = false;
                    _nextBufferToSend = _nextBufferToSend.Next;
                    break;
                }
                else
                {
                    if (timestamp > _nextBufferToSend.SyncTimestamp - 500)
                    {
                        _syncFrame.Item->Receiver.Addr.Addr = port.SubnetBroadcast;
                        port.SendMessageAsync(_syncFrame.Item);
                        port.AdapterInfo.LastSyncTimestamp = _nextBufferToSend.SyncTimestamp;
                        _nextBufferToSend.IsReadyToSend = false;
                        _nextBufferToSend = _nextBufferToSend.Next;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                if (timestamp > _nextBufferToSend.Timestamp - 500)
                {
                    port.SendMessageAsync(_nextBufferToSend.DmxOutputBuffer.Item);
                    _nextBufferToSend.DataSent = true;

                    // A SyncTimestamp of 0 marks a frame that needs no sync, so the slot is
                    // consumed as soon as its data goes out.
                    if (_nextBufferToSend.SyncTimestamp == 0)
                    {
                        _nextBufferToSend.IsReadyToSend = false;
                        _nextBufferToSend = _nextBufferToSend.Next;
                    }
                }

                break;
            }
        }
    }

    ~ArtNetUniverseImplementation()
    {
        Dispose(false);
    }

    public override string ToString()
    {
        return $"ArtNet Universe {UniverseId} for {new IPAddress(ResolvedOutputIp)}";
    }

    protected override void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
    {
        if (property == UnicastIpProperty)
        {
            ((ArtNetUniverseImplementationRepository)Owner).ResolveUniverseIpAndPort(this);
        }

        // The revoke call needs the old universe number, so it runs before _dmxUniverses[0] is
        // overwritten. Input is then granted for the new number according to IsInput.
        if (property == UniverseIdProperty)
        {
            ((ArtNetUniverseImplementationRepository)Owner).AllowDmxIn(_dmxUniverses[0], false);
            _dmxUniverses[0] = UniverseId;
            ((ArtNetUniverseImplementationRepository)Owner).AllowDmxIn(_dmxUniverses[0], IsInput);

            ((ArtNetUniverseImplementationRepository)Owner).ResolveUniverseIpAndPort(this);
            _dmxFunctionRepository?.IncrementSetupIndex();
        }

        if (property == DataLengthProperty)
        {
            // A negative DataLength becomes 0, and one above ArtDmx.MaxDataLength becomes that
            // maximum.
            _dmxSendLength[0] = Math.Clamp(DataLength, 0, ArtDmx.MaxDataLength);
            _dmxFunctionRepository?.IncrementSetupIndex();
        }

        if (property == IsInputProperty)
        {
            _isConfiguredAsInput[0] = IsInput;
            ((ArtNetUniverseImplementationRepository)Owner).AllowDmxIn(_dmxUniverses[0], IsInput);
            _dmxFunctionRepository?.IncrementSetupIndex();
        }
    }

    /// <summary>
    /// Reapplies every property in the same order as the single updates: revoke input for the old
    /// universe, store the new values, grant input as configured, then resolve the output address.
    /// </summary>
    protected override void OnReload()
    {
        ((ArtNetUniverseImplementationRepository)Owner).AllowDmxIn(_dmxUniverses[0], false);
        _dmxUniverses[0] = UniverseId;

        _dmxSendLength[0] = Math.Clamp(DataLength, 0, ArtDmx.MaxDataLength);

        _isConfiguredAsInput[0] = IsInput;
        ((ArtNetUniverseImplementationRepository)Owner).AllowDmxIn(_dmxUniverses[0], IsInput);

        ((ArtNetUniverseImplementationRepository)Owner).ResolveUniverseIpAndPort(this);
        _dmxFunctionRepository?.IncrementSetupIndex();
    }

    /// <summary>
    /// _isDisposed makes this idempotent. On the Dispose path it spins while _isFrameScheduling is
    /// true, so the sync frame and slots are not freed during scheduling; the finalizer path skips
    /// that wait.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            _isDisposed = true;

            if (disposing)
            {
                var spinner = new SpinWait();

                while (_isFrameScheduling)
                {
                    spinner.SpinOnce();
                }
            }

            Port = null;
            _syncFrame.Dispose();

            for (var i = 0; i < _dmxBuffers.Length; i++)
            {
                _dmxBuffers[i].Dispose();
            }
        }
    }

    private sealed class DmxFrameData : IDisposable
    {
        public Unmanaged<SendBuffer> DmxOutputBuffer = new Unmanaged<SendBuffer>(1, 0);
        public volatile bool DataSent;
        public volatile bool IsReadyToSend;
        /// <summary>
        /// The slot ProcessNextTick moves to after consuming this one.
        /// </summary>
        public DmxFrameData Next;
        public long SyncTimestamp;
        public long Timestamp;

        public void Dispose()
        {
            DmxOutputBuffer.Dispose();
        }
    }
}
