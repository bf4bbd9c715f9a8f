/*
 * Uploads a byte array to a legacy ENet2 device as a state machine driven from three directions:
 * the public calls, a single auto-resetting response timer, and the device's ENet2 message event.
 * StartTransfer optionally waits, switches the device runlevel if needed, then sends a header;
 * each accepted reply moves to a ready state and raises OnReadyToTransfer, after which
 * TransferNextBlock sends the next block of at most 1024 bytes or, once all bytes are
 * acknowledged, the end message. The timer resends or re-arms the current step and fails the
 * transfer when a shared countdown reaches zero. State is swapped under a lock, and an instance
 * serves one transfer only.
 */
using System;
using System.Timers;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Timer = System.Timers.Timer;

namespace Torverex.Devices.ENet.Management;

/// <summary>
/// Implements a file transfer to a legacy ENet2 device.
/// </summary>
internal sealed class ENet2FileTransfer : ENetFileTransfer, IDisposable
{
    private static int _idoCounter;

    /// <summary>
    /// Guards only reads and writes of _state; the handlers read the state once and act on that
    /// snapshot.
    /// </summary>
    private readonly object _syncRoot = new();
    private RemoteENet2DeviceLegacy _device;
    /// <summary>
    /// Serves as the one timeout for every phase; its interval is set per phase and its ticks land
    /// in OnOperationResponseTimerElapsed.
    /// </summary>
    private readonly Timer _operationResponseTimer = new();
    /// <summary>
    /// Staging buffer for one data message, so 0x400 (1024) bytes is the largest block sent.
    /// </summary>
    private readonly byte[] _exData = new byte[0x400];
    private bool _isDisposed;
    private ENetFileTransferState _state;
    private uint _currentMessageId;
    /// <summary>
    /// Size of the block in flight, added to BytesTransferred only when the device acknowledges it,
    /// so a resend reuses the same offset.
    /// </summary>
    private int _bytesTransferredThisBlock;
    /// <summary>
    /// Counts seconds during the initial wait and afterwards the attempts left in every phase;
    /// several paths reset it to 5 and several do not, so one phase can inherit what another left.
    /// </summary>
    private int _initialWaitCounter = 5;
    /// <summary>
    /// Stopwatch ticks taken when a block or end message is sent, used to add the round-trip time
    /// to TotalTransferTime.
    /// </summary>
    private long _timestampOperationBegin;
    /// <summary>
    /// Set only when the device reports full memory or a message phase error; stays null for
    /// timeouts and cancellation.
    /// </summary>
    private string _lastError;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="device">The device being targeted.</param>
    /// <param name="file_type">Type of the file.</param>
    /// <param name="file_name">Name of the file.</param>
    /// <param name="target_name">Name of the file on the target.</param>
    /// <param name="required_runlevel">Runlevel required for transfer.</param>
    /// <param name="run_after_transfer">Run transferred MSX after transfer.</param>
    /// <param name="data">The file contents.</param>
    /// <param name="initial_wait_time">The initial wait time.</param>
    /// <exception cref="ArgumentNullException"><paramref name="device"/> is <see langword="null"/>.
    /// </exception>
    public ENet2FileTransfer(RemoteENet2DeviceLegacy device, object file_type, string file_name, string target_name,
        ENetRunlevel required_runlevel, bool run_after_transfer, byte[] data, int initial_wait_time)
        : base(file_type, file_name, target_name, required_runlevel, run_after_transfer, data, initial_wait_time)
    {

        if (device == null)
            throw new ArgumentNullException(nameof(device));

        _device = device;
        // Fixes the total at construction, so the header size and the completion test both use
        // this length.
        BytesTotal = _data.Length;
        // Subscribes for replies straight away; Dispose and SetDevice are the places that detach
        // this handler again.
        _device.ENet2MessageReceived += OnENet2MessageReceived;

        // AutoReset keeps ticking at the current interval, which is what gives the retry loops
        // their repeated attempts without re-arming.
        _operationResponseTimer.AutoReset = true;
        _operationResponseTimer.Elapsed += OnOperationResponseTimerElapsed;
    }

    public void Dispose()
    {
        // Runs cancellation first, so disposing a running transfer marks it Failed and may send an
        // end message.
        Dispose(final: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The final flag only chooses whether managed cleanup runs; without it only the disposed flag
    /// is set.
    /// </summary>
    void Dispose(bool final)
    {
        if (_isDisposed)
            return;

        // Set before CancelOperation is called, because CancelOperation calls back into Dispose
        // and this flag stops that loop.
        _isDisposed = true;

        if (final)
        {
            CancelOperation();
            _operationResponseTimer.Dispose();
            _device.ENet2MessageReceived -= OnENet2MessageReceived;
        }
    }

    /// <summary>
    /// Gets the state of the transfer.
    /// </summary>
    /// <returns>A <see cref="ENetFileTransferState"/> value.</returns>
    public override ENetFileTransferState GetState()
    {
        // Locked read so timer and message threads see the latest value written by SetState.
        lock (_syncRoot)
            return _state;
    }

    /// <summary>
    /// Starts the transfer process.
    /// </summary>
    /// <exception cref="InvalidOperationException">Not in a startable state</exception>
    public override void StartTransfer()
    {
        // Only Idle is accepted; any later state, including Completed or Failed, needs a new
        // instance.
        if (GetState() != ENetFileTransferState.Idle)
            throw new InvalidOperationException("An operation is already in progress, or this instance has already been used. Create a new instance for a new file transfer.");

        // With a wait of 3 the counter goes 3, then the 1-second ticks make it 2, 1, 0 and the
        // third tick starts the transfer.
        if (InitialWaitTime > 0)
        {
            _initialWaitCounter = InitialWaitTime;
            SetState(ENetFileTransferState.WaitingToStart);
            _operationResponseTimer.Enabled = false;
            _operationResponseTimer.Interval = 1000.000000;
            _operationResponseTimer.Enabled = true;
            return;
        }

        // Reads the last device info the device configuration holds; a mismatch requests the
        // runlevel first and the header waits for a matching device info message.
        if (((ENet2DeviceConfigurationLegacy)_device.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != RequiredRunlevel)
        {
            SetState(ENetFileTransferState.ChangingRunlevel);
            _device.SetRunlevel(RequiredRunlevel);
        }
        else
        {
            SetState(ENetFileTransferState.InProgress_HeaderSending);
            // Message IDs start at 1 for the header; each accepted header or block adds one, so a
            // 2500-byte file uses ID 1 for the header, 2 to 4 for its blocks and 5 for the end
            // message.
            _currentMessageId = 1;
            BytesTransferred = 0;
            TotalTransferTime = new TimeSpan(0L);
            OnStatisticsChanged();
            IENet2Message message = ENet2MessageCreator.CreateHeaderMessage(_currentMessageId, ENet2TransferType.File, (uint)_data.Length, FileName);
            _device.SendMessage(message, null);
        }

        // Both branches share this 3-second timeout; with the counter at 5 the header or runlevel
        // request is repeated on four ticks and the fifth fails the transfer.
        _operationResponseTimer.Enabled = false;
        _operationResponseTimer.Interval = 3000.000000;
        _operationResponseTimer.Enabled = true;
    }

    /// <summary>
    /// Transfers the next block.
    /// </summary>
    public override void TransferNextBlock()
    {
        // Does nothing in any other state, so it is meant to be called after OnReadyToTransfer has
        // put the transfer into a ready state.
        switch (GetState())
        {
            case ENetFileTransferState.InProgress_ReadyForNextBlock:
                // Takes the smaller of the buffer size and what is left; a 2500-byte file goes out
                // as 1024, 1024 and 452 bytes.
                _bytesTransferredThisBlock = System.Math.Min(_exData.Length, BytesTotal - BytesTransferred);
                System.Buffer.BlockCopy(_data, BytesTransferred, _exData, 0, _bytesTransferredThisBlock);
                SetState(ENetFileTransferState.InProgress_BlockSending);
                _timestampOperationBegin = System.Diagnostics.Stopwatch.GetTimestamp();
                // The ID is not advanced here, so a resent block carries the same ID as the first
                // attempt.
                _device.SendMessage(ENet2MessageCreator.CreateDataMessage(_currentMessageId, (ushort)_bytesTransferredThisBlock, _exData), null);
                _operationResponseTimer.Enabled = false;
                // Blocks get the shortest timeout; a timeout tick sends control back through
                // OnReadyToTransfer so this method resends the same block.
                _operationResponseTimer.Interval = 500.000000;
                _operationResponseTimer.Enabled = true;
                break;
            // Reached once every byte is acknowledged; the end message carries the full size and
            // the current message ID.
            case ENetFileTransferState.InProgress_Completed:
                SetState(ENetFileTransferState.InProgress_EndSending);
                _timestampOperationBegin = System.Diagnostics.Stopwatch.GetTimestamp();
                _device.SendMessage(ENet2MessageCreator.CreateEndMessage(_currentMessageId, (uint)BytesTotal, (ushort)0), null);
                _operationResponseTimer.Enabled = false;
                _operationResponseTimer.Interval = 1000.000000;
                _operationResponseTimer.Enabled = true;
                break;
        }
    }

    /// <summary>
    /// Gets the last error message.
    /// </summary>
    /// <returns></returns>
    public override string GetLastErrorMessage()
    {
        return _lastError;
    }

    /// <summary>
    /// Cancels the ongoing operation.
    /// </summary>
    public override void CancelOperation()
    {
        // The base call runs before the local state changes are made.
        base.CancelOperation();
        _operationResponseTimer.Enabled = false;
        // Keeps the state as it was before being marked Failed, for the end-message check below.
        ENetFileTransferState state = GetState();
        if (_state != ENetFileTransferState.Idle && _state != ENetFileTransferState.Completed && _state != ENetFileTransferState.Failed)
            SetState(ENetFileTransferState.Failed);

        // The range test relies on the numeric order of the enum values; inside it the device is
        // told to stop, with the count of bytes it has acknowledged so far.
        if (state >= ENetFileTransferState.InProgress_ReadyForNextBlock && state <= ENetFileTransferState.InProgress_EndSending)
        {
            IENet2Message message = ENet2MessageCreator.CreateEndMessage(_currentMessageId, (uint)BytesTransferred, (ushort)0);
            _device.SendMessage(message, null);
        }

        // Cancelling also disposes, so a cancelled instance stops listening to the device and
        // cannot be restarted.
        if (!_isDisposed)
            Dispose(final: true);
    }

    /// <summary>
    /// The swap happens under the lock, while the event is raised outside it so listeners can call
    /// GetState without blocking.
    /// </summary>
    private void SetState(ENetFileTransferState newState)
    {
        ENetFileTransferState oldState;
        lock (_syncRoot)
        {
            oldState = _state;
            _state = newState;
        }

        // Setting the same state again raises nothing, so repeated retries into one state do not
        // produce duplicate events.
        if (oldState != newState)
            OnStateChanged(new ValueChangedEventArgs<ENetFileTransferState>(oldState, newState));
    }

    /// <summary>
    /// Runs on the timer's thread; every phase that is waiting for a reply decrements the shared
    /// counter here, and the terminal states fall through to the default case.
    /// </summary>
    private void OnOperationResponseTimerElapsed(object sender, ElapsedEventArgs e)
    {
        ENetFileTransferState state = GetState();
        switch (state)
        {
            case ENetFileTransferState.WaitingToStart:
                {
                    // Pre-decrement means the start happens on the tick that brings the counter to
                    // zero, not one tick later.
                    if (--_initialWaitCounter > 0)
                        break;

                    // Resets the countdown so the runlevel or header phase that follows gets five
                    // ticks.
                    _initialWaitCounter = 5;
                    if (((ENet2DeviceConfigurationLegacy)_device.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != RequiredRunlevel)
                    {
                        SetState(ENetFileTransferState.ChangingRunlevel);
                        _device.SetRunlevel(RequiredRunlevel);
                    }
                    else
                    {
                        SetState(ENetFileTransferState.InProgress_HeaderSending);
                        _currentMessageId = 1;
                        BytesTransferred = 0;
                        TotalTransferTime = new TimeSpan(0L);
                        OnStatisticsChanged();
                        IENet2Message message = ENet2MessageCreator.CreateHeaderMessage(_currentMessageId, ENet2TransferType.File, (uint)_data.Length, FileName);
                        _device.SendMessage(message, null);
                    }

                    _operationResponseTimer.Enabled = false;
                    _operationResponseTimer.Interval = 3000.000000;
                    _operationResponseTimer.Enabled = true;
                    break;
                }

            case ENetFileTransferState.ChangingRunlevel:
                // Each remaining tick asks the device again; reaching zero stops the timer and
                // resets the ID and counter.
                if (--_initialWaitCounter == 0)
                {
                    SetState(ENetFileTransferState.Failed);
                    _currentMessageId = 0;
                    _initialWaitCounter = 5;
                    _operationResponseTimer.Enabled = false;
                }
                else
                {
                    _device.SetRunlevel(RequiredRunlevel);
                }
                break;
            case ENetFileTransferState.InProgress_HeaderSending:
                {
                    // The resent header reuses the current ID, so a reply to any attempt matches.
                    if (--_initialWaitCounter == 0)
                    {
                        SetState(ENetFileTransferState.Failed);
                        _currentMessageId = 0;
                        _initialWaitCounter = 5;
                        _operationResponseTimer.Enabled = false;
                        break;
                    }

                    IENet2Message message2 = ENet2MessageCreator.CreateHeaderMessage(_currentMessageId, ENet2TransferType.File, (uint)BytesTotal, FileName);
                    _device.SendMessage(message2, null);
                    break;
                }
            case ENetFileTransferState.InProgress_BlockSending:
                {
                    // The counter is reset to 5 only by an acknowledgement or Retry, so these
                    // ticks use whatever the previous step left.
                    if (--_initialWaitCounter == 0)
                    {
                        _operationResponseTimer.Enabled = false;
                        SetState(ENetFileTransferState.Failed);
                        break;
                    }

                    // Leaves BytesTransferred untouched, so the next TransferNextBlock call
                    // resends the unacknowledged block.
                    SetState((BytesTransferred >= BytesTotal) ? ENetFileTransferState.InProgress_Completed : ENetFileTransferState.InProgress_ReadyForNextBlock);
                    OnReadyToTransfer();
                    break;
                }
            case ENetFileTransferState.InProgress_EndSending:
                // A tick that does not fail returns to InProgress_Completed, and the next
                // TransferNextBlock sends the end message again.
                if (--_initialWaitCounter == 0)
                {
                    _operationResponseTimer.Enabled = false;
                    SetState(ENetFileTransferState.Failed);
                }
                else
                {
                    SetState(ENetFileTransferState.InProgress_Completed);
                    OnReadyToTransfer();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs on the device's event thread; messages that do not fit the current state, or carry a
    /// different ID, are ignored, leaving the timer to retry.
    /// </summary>
    private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
    {
        ENetFileTransferState state = GetState();
        switch (state)
        {
            case ENetFileTransferState.ChangingRunlevel:
                {
                    // Only a device info message already reporting the required runlevel moves on;
                    // the counter is not reset, so header retries get what the runlevel phase
                    // left.
                    if (!(e.Message is ENetDeviceInfo deviceInfo) || deviceInfo.GetRunlevel() != RequiredRunlevel)
                        return;

                    SetState(ENetFileTransferState.InProgress_HeaderSending);
                    _currentMessageId = 1;
                    BytesTransferred = 0;
                    TotalTransferTime = new TimeSpan(0L);
                    OnStatisticsChanged();
                    IENet2Message message = ENet2MessageCreator.CreateHeaderMessage(_currentMessageId, ENet2TransferType.File, (uint)_data.Length, FileName);
                    _device.SendMessage(message, null);
                    _operationResponseTimer.Enabled = false;
                    _operationResponseTimer.Interval = 3000.000000;
                    _operationResponseTimer.Enabled = true;
                    break;
                }
            case ENetFileTransferState.InProgress_HeaderSending:
                {
                    // Replies are matched on the header ID, so late replies to older IDs are
                    // ignored.
                    if (!(e.Message is ServerTransferStatusMessage headerStatus) || headerStatus.ID != _currentMessageId)
                        return;

                    switch (headerStatus.Status)
                    {
                        case ServerTransferStatus.MemoryFull:
                            _lastError = "Not enough memory to save the transferred file (from either the tranfer starting or a re-flashing operation). Can not continue.";
                            _operationResponseTimer.Enabled = false;
                            SetState(ENetFileTransferState.Failed);
                            return;
                        case ServerTransferStatus.MessagePhaseError:
                            _lastError = "The transfer state of the data, maintained in the target device and the transfer engine, are out of sync, and the transfer can not continue.";
                            _operationResponseTimer.Enabled = false;
                            SetState(ENetFileTransferState.Failed);
                            return;
                        case ServerTransferStatus.Retry:
                            // The response timer sends the header again.
                            return;
                    }

                    // Any status other than the three handled above counts as acceptance of the
                    // header.
                    _operationResponseTimer.Enabled = false;
                    SetState(ENetFileTransferState.InProgress_ReadyForNextBlock);
                    // The first block therefore goes out with ID 2.
                    _currentMessageId++;
                    OnReadyToTransfer();
                    break;
                }
            case ENetFileTransferState.InProgress_BlockSending:
                {
                    TransferMessageBase transferMessage = e.Message as TransferMessageBase;
                    ServerTransferStatusMessage blockStatus = e.Message as ServerTransferStatusMessage;
                    // A data acknowledgement or an OK status both count, but only with the ID of
                    // the block in flight.
                    if ((e.Message is TransferDataAcknowledgeMessage || (blockStatus != null && blockStatus.Status == ServerTransferStatus.OK)) && transferMessage.ID == _currentMessageId)
                    {
                        _operationResponseTimer.Enabled = false;
                        _initialWaitCounter = 5;
                        long timestamp4 = System.Diagnostics.Stopwatch.GetTimestamp();
                        // Converts Stopwatch ticks to whole milliseconds, then to TimeSpan ticks;
                        // at a frequency of 10,000,000 a gap of 2,345,678 ticks becomes 234 ms, or
                        // 2,340,000 TimeSpan ticks, so part-milliseconds are dropped.
                        TotalTransferTime = TotalTransferTime.Add(new TimeSpan((timestamp4 - _timestampOperationBegin) / (System.Diagnostics.Stopwatch.Frequency / 1000) * 10000));
                        BytesTransferred += _bytesTransferredThisBlock;
                        _bytesTransferredThisBlock = 0;
                        _currentMessageId++;
                        OnStatisticsChanged();
                        SetState((BytesTransferred >= BytesTotal) ? ENetFileTransferState.InProgress_Completed : ENetFileTransferState.InProgress_ReadyForNextBlock);
                        OnReadyToTransfer();
                        return;
                    }

                    // Other message types with a different ID are ignored here.
                    if (blockStatus == null)
                        return;

                    switch (blockStatus.Status)
                    {
                        case ServerTransferStatus.MemoryFull:
                            _lastError = "Not enough memory to save the transferred file (from either the tranfer starting or a re-flashing operation). Can not continue.";
                            _operationResponseTimer.Enabled = false;
                            SetState(ENetFileTransferState.Failed);
                            break;
                        case ServerTransferStatus.MessagePhaseError:
                            _lastError = "The transfer state of the data, maintained in the target device and the transfer engine, are out of sync, and the transfer can not continue.";
                            _operationResponseTimer.Enabled = false;
                            SetState(ENetFileTransferState.Failed);
                            break;
                        // Counts the elapsed time but neither the bytes nor the ID, so the same
                        // block is sent again at once instead of after a timeout.
                        case ServerTransferStatus.Retry:
                            {
                                _operationResponseTimer.Enabled = false;
                                _initialWaitCounter = 5;
                                long timestamp2 = System.Diagnostics.Stopwatch.GetTimestamp();
                                TotalTransferTime = TotalTransferTime.Add(new TimeSpan((timestamp2 - _timestampOperationBegin) / (System.Diagnostics.Stopwatch.Frequency / 1000) * 10000));
                                OnStatisticsChanged();
                                SetState((BytesTransferred >= BytesTotal) ? ENetFileTransferState.InProgress_Completed : ENetFileTransferState.InProgress_ReadyForNextBlock);
                                OnReadyToTransfer();
                                break;
                            }
                    }
                    break;
                }
            case ENetFileTransferState.InProgress_EndSending:
                {
                    // During the end phase a data acknowledgement is treated as an error and ends
                    // the transfer.
                    if (e.Message is TransferDataAcknowledgeMessage)
                    {
                        _operationResponseTimer.Enabled = false;
                        SetState(ENetFileTransferState.Failed);
                        break;
                    }
                    if (e.Message is ServerTransferStatusMessage endStatus)
                        switch (endStatus.Status)
                        {
                            case ServerTransferStatus.OK:
                            case ServerTransferStatus.AlreadyVersioned:
                                // AlreadyVersioned is accepted like OK, but only when the ID
                                // matches the end message.
                                if (endStatus.ID == _currentMessageId)
                                {
                                    _operationResponseTimer.Enabled = false;
                                    long timestamp3 = System.Diagnostics.Stopwatch.GetTimestamp();
                                    TotalTransferTime = TotalTransferTime.Add(new TimeSpan((timestamp3 - _timestampOperationBegin) / (System.Diagnostics.Stopwatch.Frequency / 1000) * 10000));
                                    // Set directly to the total rather than added, since the end
                                    // reply confirms the whole file.
                                    BytesTransferred = BytesTotal;
                                    _bytesTransferredThisBlock = 0;
                                    OnStatisticsChanged();
                                    SetState(ENetFileTransferState.Completed);
                                    break;
                                }
                                // An OK or AlreadyVersioned reply carrying another ID fails the
                                // transfer instead of being ignored.
                                _operationResponseTimer.Enabled = false;
                                SetState(ENetFileTransferState.Failed);
                                break;
                            case ServerTransferStatus.MemoryFull:
                                _operationResponseTimer.Enabled = false;
                                _lastError = "Not enough memory to save the transferred file (from either the tranfer starting or a re-flashing operation). Can not continue.";
                                SetState(ENetFileTransferState.Failed);
                                break;
                            case ServerTransferStatus.MessagePhaseError:
                                _operationResponseTimer.Enabled = false;
                                _lastError = "The transfer state of the data, maintained in the target device and the transfer engine, are out of sync, and the transfer can not continue.";
                                SetState(ENetFileTransferState.Failed);
                                break;
                            case ServerTransferStatus.Retry:
                                {
                                    _operationResponseTimer.Enabled = false;
                                    _initialWaitCounter = 5;
                                    long timestamp = System.Diagnostics.Stopwatch.GetTimestamp();
                                    TotalTransferTime = TotalTransferTime.Add(new TimeSpan((timestamp - _timestampOperationBegin) / (System.Diagnostics.Stopwatch.Frequency / 1000) * 10000));
                                    OnStatisticsChanged();
                                    // Goes back one step so the next TransferNextBlock call sends
                                    // the end message again.
                                    SetState(ENetFileTransferState.InProgress_Completed);
                                    OnReadyToTransfer();
                                    break;
                                }
                        }
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Moves the transfer to another device object, for example when the connection is replaced,
    /// keeping the current state and progress.
    /// </summary>
    internal override void SetDevice(IRemoteENetDevice device)
    {
        // A device of any other type is ignored without error.
        if (device is not RemoteENet2DeviceLegacy remoteENet2DeviceLegacy)
            return;

        // Detaches from the old device first so replies from it no longer reach this transfer.
        _device.ENet2MessageReceived -= OnENet2MessageReceived;
        _device = remoteENet2DeviceLegacy;
        // A disposed instance takes the new device but does not subscribe to it.
        if (!_isDisposed)
            _device.ENet2MessageReceived += OnENet2MessageReceived;
    }
}
