/*
 * Uploads a byte array to a legacy ENet2 device as a series of stream messages, driven by a small
 * state machine whose state is read and written under a lock. StartTransfer can first wait, then
 * changes the device runlevel if needed, then opens a stream. After that, device replies and one
 * repeating timeout timer move the state forward or retry a step. Whenever a step is acknowledged
 * or needs resending, OnReadyToTransfer tells the caller to call TransferNextBlock, which sends
 * one data block or the end-of-data message for the current state. The timer and message handlers
 * share _retriesLeft, which is refilled to 5 after a successful reply; in the pending and await
 * states it reaching zero ends the transfer in Failed.
 */
using System;
using System.Diagnostics;
using System.Timers;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Timer = System.Timers.Timer;

namespace Torverex.Devices.ENet.Management
{
    internal sealed class ENet2FileTransferLegacy : ENetFileTransfer, IDisposable
    {
        /// <summary>
        /// Number of timeout ticks allowed per step. The handlers refill the counter with the
        /// literal 5, which matches this value.
        /// </summary>
        private const int MaxRetries = 5;
        
        /// <summary>
        /// Guards only _state. Reads go through GetState and writes through ChangeState.
        /// </summary>
        private readonly object _stateAccess = new object();
        /// <summary>
        /// Lets only one of two racing callers act on a data block: the device reply or the timeout
        /// tick for it. The block is then either acknowledged or retried, not both.
        /// </summary>
        private readonly object _acknowledgeAccess = new object();
        /// <summary>
        /// Staging buffer for one block, so blocks are at most 1024 bytes. For example, 2500 bytes
        /// go out as blocks of 1024, 1024 and 452.
        /// </summary>
        private readonly byte[] _dataBuffer = new byte[1024];
        /// <summary>
        /// One timer serves every wait, and its interval is reset per step: 1 s per initial-wait
        /// tick, 3 s for the runlevel and open requests, 0.5 s per data block and 1 s for
        /// end-of-data. AutoReset keeps it ticking until a handler disables it.
        /// </summary>
        private readonly Timer _timeoutTimer = new Timer();
        private RemoteENet2DeviceLegacy _device;
        private bool _isDisposed;
        private ENetFileTransferState _state;
        /// <summary>
        /// Counts down on each timer tick. During InitialWait it holds the remaining seconds
        /// instead of retries.
        /// </summary>
        private int _retriesLeft = MaxRetries;
        /// <summary>
        /// Sequence number of the message awaiting a reply. Replies are matched against it, and it
        /// grows by one per acknowledged message.
        /// </summary>
        private uint _currentSequenceNumber;
        /// <summary>
        /// Bytes copied for the block in flight. They are added to BytesTransferred only when that
        /// block is acknowledged.
        /// </summary>
        private int _currentBlockSize;
        /// <summary>
        /// Stopwatch ticks taken when the last block or end-of-data message was sent. The elapsed
        /// time is added to TotalTransferTime when the reply arrives.
        /// </summary>
        private long _transferStartTimestamp;
        /// <summary>
        /// Set only when the device replies Error or WrongSeq; otherwise it stays null.
        /// </summary>
        private string _lastErrorMessage;

        /// <summary>
        /// Subscribes to the device's messages at once, so replies are seen from construction on.
        /// The handler acts only in the states it lists.
        /// </summary>
        public ENet2FileTransferLegacy(RemoteENet2DeviceLegacy device, object token, string displayName, string fileName, ENetRunlevel requiredRunlevel, bool retryOnError, byte[] data, int initialWaitTime)
            : base(token, displayName, fileName, requiredRunlevel, retryOnError, data, initialWaitTime)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            _device = device;

            BytesTotal = _data.Length;

            _device.ENet2MessageReceived += HandleDeviceENet2MessageReceived;

            _timeoutTimer.AutoReset = true;
            _timeoutTimer.Elapsed += HandleTimeoutTimerElapsed;
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set before CancelOperation runs. CancelOperation calls Dispose(true) itself,
        /// and the early return here stops that from repeating the work.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            if (isDisposing)
            {
                // Cancels first, so an open stream gets its end-of-data notice before the timer is
                // disposed and the handler removed.
                CancelOperation();
                _timeoutTimer.Dispose();
                _device.ENet2MessageReceived -= HandleDeviceENet2MessageReceived;
            }
        }

        #endregion

        public override ENetFileTransferState GetState()
        {
            lock (_stateAccess)
            {
                return _state;
            }
        }

        public override void StartTransfer()
        {
            // A transfer object runs once. Any state other than Closed, including Completed or
            // Failed, rejects a second start.
            if (GetState() != ENetFileTransferState.Closed)
            {
                throw new InvalidOperationException("File transfer already in progress.");
            }

            // InitialWaitTime is reused as a count of one-second ticks. For example, 3 gives the
            // counts 2, 1 and 0, so the transfer proceeds on the third tick, about 3 s after
            // start.
            if (InitialWaitTime > 0)
            {
                _retriesLeft = InitialWaitTime;
                // wait InitialWaitTime seconds, check state every second
                ChangeState(ENetFileTransferState.InitialWait);
                _timeoutTimer.Enabled = false;
                _timeoutTimer.Interval = 1000;
                _timeoutTimer.Enabled = true;
                return;
            }

            if (((ENet2DeviceConfigurationLegacy) _device.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != RequiredRunlevel)
            {
                // The device's answer arrives as a device-info message in
                // HandleDeviceENet2MessageReceived, which then opens the stream.
                ChangeState(ENetFileTransferState.SetRunlevelPending);
                _device.SetRunlevel(RequiredRunlevel);
            }
            else
            {
                ChangeState(ENetFileTransferState.UploadStartPending);
                // The open request always uses sequence number 1, and its acknowledgement must
                // echo it.
                _currentSequenceNumber = 1;
                BytesTransferred = 0;
                TotalTransferTime = new TimeSpan(0);
                OnStatisticsChanged();

                IENet2Message openRequest = ENet2MessageCreator.CreateENetStreamOpen(_currentSequenceNumber, ENetStreamCommand.FileWrite, (uint)_data.Length, FileName);
                _device.SendMessage(openRequest);
            }
            // wait 3 seconds and if there was no response increment
            _timeoutTimer.Enabled = false;
            _timeoutTimer.Interval = 3000;
            _timeoutTimer.Enabled = true;
        }

        /// <summary>
        /// Sends whatever the current state calls for and does nothing in other states. The caller
        /// is meant to call it after each OnReadyToTransfer.
        /// </summary>
        public override void TransferNextBlock()
        {
            switch (GetState())
            {
                case ENetFileTransferState.ReadyToSend:
                    // Takes a full buffer or whatever is left. With 2500 bytes total and 2048
                    // already acknowledged, the block is Math.Min(1024, 452) = 452.
                    _currentBlockSize = Math.Min(_dataBuffer.Length, BytesTotal - BytesTransferred);
                    Buffer.BlockCopy(_data, BytesTransferred, _dataBuffer, 0, _currentBlockSize);

                    ChangeState(ENetFileTransferState.AwaitReceiveAcknowledge);

                    _transferStartTimestamp = Stopwatch.GetTimestamp();
                    // The cast to ushort cannot truncate, because the block size is at most 1024.
                    IENet2Message writeRequest = ENet2MessageCreator.CreateENetStreamData(_currentSequenceNumber, (ushort)_currentBlockSize, _dataBuffer);
                    _device.SendMessage(writeRequest);
				    // wait 0.5s and if there was no response (and we were not canceled) increment
				    _timeoutTimer.Enabled = false;
				    _timeoutTimer.Interval = 500;
				    _timeoutTimer.Enabled = true;
                    break;

                case ENetFileTransferState.SendEndOfData:
                    ChangeState(ENetFileTransferState.AwaitEndOfDataAcknowledge);
				    _transferStartTimestamp = Stopwatch.GetTimestamp();
                    // The end-of-data message carries the full length, which the device can check
                    // against what it received.
                    IENet2Message endOfDataRequest = ENet2MessageCreator.CreateENetStreamEndOfData(_currentSequenceNumber, (uint)BytesTotal, 0);
                    _device.SendMessage(endOfDataRequest);
				    // wait 1s and if there was no response (and we were not canceled) increment
				    _timeoutTimer.Enabled = false;
				    _timeoutTimer.Interval = 1000;
				    _timeoutTimer.Enabled = true;
                    break;
            }
        }

        public override string GetLastErrorMessage()
        {
            return _lastErrorMessage;
        }

        public override void CancelOperation()
        {
            base.CancelOperation();
            // The timer is stopped before the state changes, so a tick cannot retry a step that is
            // being cancelled.
            _timeoutTimer.Enabled = false;
            // Captured before the switch to Failed, so the end-of-data notice below goes out only
            // if the device had already acknowledged the open stream.
            var oldState = GetState();
            // Terminal states and Closed are left as they are, so cancelling a finished transfer
            // raises no state change.
            if (_state != ENetFileTransferState.Closed && _state != ENetFileTransferState.Completed && _state != ENetFileTransferState.Failed)
            {
                ChangeState(ENetFileTransferState.Failed);
            }

            if (oldState == ENetFileTransferState.ReadyToSend || oldState == ENetFileTransferState.AwaitReceiveAcknowledge || oldState == ENetFileTransferState.SendEndOfData || oldState == ENetFileTransferState.AwaitEndOfDataAcknowledge)
            {
                // Reports only the bytes acknowledged so far, which tells the device the stream
                // ends short.
                IENet2Message cancelCommand = ENet2MessageCreator.CreateENetStreamEndOfData(_currentSequenceNumber, (uint)BytesTransferred, 0);
                _device.SendMessage(cancelCommand);
            }

            // Ends by disposing the object, which disposes the timer and unsubscribes from the
            // device.
            if (!_isDisposed)
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Swaps the state under the lock but raises StateChanged outside it. The event fires only
        /// when the value actually changes, so setting the same state twice raises nothing.
        /// </summary>
        private void ChangeState(ENetFileTransferState newState)
        {
            ENetFileTransferState oldState;

            lock (_stateAccess)
            {
                oldState = _state;
                _state = newState;
            }

            if (oldState != newState)
            {
                OnStateChanged(new ValueChangedEventArgs<ENetFileTransferState>(oldState, newState));
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread. This handler can therefore run
        /// alongside HandleDeviceENet2MessageReceived, so it reads the state fresh on each tick.
        /// </summary>
        private void HandleTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            switch (GetState())
            {
                case ENetFileTransferState.InitialWait:
                    if (--_retriesLeft > 0)
                    {
                        // continue waiting until timeout
                        break;
                    }
                    // The countdown has used up the counter, so it is refilled for the SetRunlevelPending and
                    // UploadStartPending retries that follow.
                    _retriesLeft = 5;

                    if (((ENet2DeviceConfigurationLegacy) _device.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != RequiredRunlevel)
                    {
                        ChangeState(ENetFileTransferState.SetRunlevelPending);
                        _device.SetRunlevel(RequiredRunlevel);
                    }
                    else
                    {
                        ChangeState(ENetFileTransferState.UploadStartPending);
                        _currentSequenceNumber = 1;
                        BytesTransferred = 0;
                        TotalTransferTime = new TimeSpan(0);
                        OnStatisticsChanged();

                        IENet2Message openRequest = ENet2MessageCreator.CreateENetStreamOpen(_currentSequenceNumber, ENetStreamCommand.FileWrite, (uint)_data.Length, FileName);
                        _device.SendMessage(openRequest);
                    }
                    // wait 3 seconds and if there was no response increment
                    _timeoutTimer.Enabled = false;
                    _timeoutTimer.Interval = 3000;
                    _timeoutTimer.Enabled = true;

                    break;

                // Each 3 s tick resends the runlevel request. Starting from 5, that gives four
                // resends, and the fifth silent tick ends in Failed after about 15 s.
                case ENetFileTransferState.SetRunlevelPending:
                    // Each 3 s tick resends the runlevel request. Starting from 5, that gives four
                    // resends, and the fifth silent tick ends in Failed after about 15 s.
                    if (--_retriesLeft == 0)
                    {
                        ChangeState(ENetFileTransferState.Failed);
                        _currentSequenceNumber = 0;
                        _retriesLeft = 5;
                        _timeoutTimer.Enabled = false;
                    }
                    else
                    {
                        _device.SetRunlevel(RequiredRunlevel);
                    }
                    break;

                case ENetFileTransferState.UploadStartPending:
                    // Same pattern as the runlevel wait. Each tick resends the open request with
                    // sequence number 1 until an acknowledgement arrives or the count runs out.
                    if (--_retriesLeft == 0)
                    {
                        ChangeState(ENetFileTransferState.Failed);
                        _currentSequenceNumber = 0;
                        _retriesLeft = 5;
                        _timeoutTimer.Enabled = false;
                    }
                    else
                    {
                        // BytesTotal equals _data.Length, so the resent request matches the first
                        // one.
                        IENet2Message openRequest = ENet2MessageCreator.CreateENetStreamOpen(_currentSequenceNumber, ENetStreamCommand.FileWrite, (uint)BytesTotal, FileName);
                        _device.SendMessage(openRequest);
                    }
                    break;

                case ENetFileTransferState.AwaitReceiveAcknowledge:
                    // The block's reply and this timeout can come at once on two threads; only the
                    // first of them, under the lock, acts on the block.
                    lock (_acknowledgeAccess)
                    {
                        if (GetState() != ENetFileTransferState.AwaitReceiveAcknowledge)
                        {
                            break;
                        }

                        if (--_retriesLeft == 0)
                        { 
                            _timeoutTimer.Enabled = false;
                            ChangeState(ENetFileTransferState.Failed);
                        }
                        else
                        {
                            // BytesTransferred only grows on an acknowledgement, so going back to
                            // ReadyToSend makes the caller's next TransferNextBlock resend the same
                            // block with the same sequence number.
                            ChangeState(BytesTransferred < BytesTotal ? ENetFileTransferState.ReadyToSend : ENetFileTransferState.SendEndOfData);
                            OnReadyToTransfer();
                        }
                    }
                    break;

                case ENetFileTransferState.AwaitEndOfDataAcknowledge:
                    // Going back to SendEndOfData makes the caller's next TransferNextBlock resend
                    // end-of-data with the same sequence number, up to four times at 1 s
                    // intervals.
                    if (--_retriesLeft == 0)
                    {
                        _timeoutTimer.Enabled = false;
                        ChangeState(ENetFileTransferState.Failed);
                    }
                    else
                    {
                        ChangeState(ENetFileTransferState.SendEndOfData);
                        OnReadyToTransfer();
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the device event, and acts only on messages that fit the
        /// current state. Anything else is ignored, and the timer then retries.
        /// </summary>
        private void HandleDeviceENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            switch (GetState())
            {
                case ENetFileTransferState.SetRunlevelPending:
                    ENetDeviceInfo deviceInfo = e.Message as ENetDeviceInfo;

                    // The null-conditional makes any message other than device info compare
                    // unequal, so only a report of the required runlevel moves on.
                    if (deviceInfo?.GetRunlevel() != RequiredRunlevel)
                    {
                        break;
                    }

                    // The runlevel step succeeded, so the open request gets a full set of retries.
                    _retriesLeft = 5;
                    ChangeState(ENetFileTransferState.UploadStartPending);
                    _currentSequenceNumber = 1;
                    BytesTransferred = 0;
                    TotalTransferTime = new TimeSpan(0);
                    OnStatisticsChanged();

                    IENet2Message openRequest = ENet2MessageCreator.CreateENetStreamOpen(_currentSequenceNumber, ENetStreamCommand.FileWrite, (uint)_data.Length, FileName);
                    _device.SendMessage(openRequest);
				    // wait 3 seconds and if there was no response increment
				    _timeoutTimer.Enabled = false;
				    _timeoutTimer.Interval = 3000;
				    _timeoutTimer.Enabled = true;
                    break;

                case ENetFileTransferState.UploadStartPending:
                    ENetStreamAck openResponse = e.Message as ENetStreamAck;
                    // An acknowledgement for some other sequence number is ignored, which leaves
                    // the 3 s retry running.
                    if (openResponse == null || openResponse.SequenceNumber != _currentSequenceNumber)
                    {
                        break;
                    }

                    _timeoutTimer.Enabled = false;
                    _retriesLeft = 5;
                    ChangeState(ENetFileTransferState.ReadyToSend);
                    // The open request used 1, so the first data block goes out as sequence 2.
                    _currentSequenceNumber++;
                    OnReadyToTransfer();
                    break;

                case ENetFileTransferState.AwaitReceiveAcknowledge:
                    lock (_acknowledgeAccess)
                    {
                        if (GetState() != ENetFileTransferState.AwaitReceiveAcknowledge)
                        {
                            break;
                        }

                        ENetStream eNetStream = e.Message as ENetStream;
                        ENetStreamAck writeResponse = e.Message as ENetStreamAck;

                        // Either a stream request or an Ok acknowledgement counts as success, but
                        // only when its sequence number matches the block in flight. Other
                        // messages fall through to the status handling below.
                        if (e.Message is ENetStreamRequest || (writeResponse != null && writeResponse.StatusMessage == ENetFileMessage.Ok))
                        {
                            if (eNetStream.SequenceNumber == _currentSequenceNumber)
                            {
                                _timeoutTimer.Enabled = false;
                                _retriesLeft = 5;

                                long stop = Stopwatch.GetTimestamp();
                                // Stopwatch ticks divided by Frequency/1000 give whole
                                // milliseconds, and times 10000 gives TimeSpan ticks. For example,
                                // with Frequency 10,000,000 a delta of 2,500,000 gives 250 ms, or
                                // 2,500,000 TimeSpan ticks; fractions of a millisecond are
                                // dropped.
                                TotalTransferTime = TotalTransferTime.Add(new TimeSpan((stop - _transferStartTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
                                BytesTransferred += _currentBlockSize;
                                _currentBlockSize = 0;

                                _currentSequenceNumber++;
                                OnStatisticsChanged();

                                // After the last block, the next state is SendEndOfData, so the
                                // caller's next TransferNextBlock closes the stream.
                                ChangeState(BytesTransferred < BytesTotal ? ENetFileTransferState.ReadyToSend : ENetFileTransferState.SendEndOfData);
                                OnReadyToTransfer();

                                break;
                            }
                        }

                        // A stream request with a mismatched sequence number stops here and is
                        // ignored.
                        if (writeResponse == null)
                        {
                            break;
                        }

                        // An Ok reply with a mismatched sequence number matches no case below, so
                        // it is ignored and the 0.5 s timeout retries the block.
                        switch (writeResponse.StatusMessage)
                        {
                            case ENetFileMessage.Error:
                                _lastErrorMessage = "The device did not accept the file. Please verify the target file name and target runlevel.";
                                _timeoutTimer.Enabled = false;
                                ChangeState(ENetFileTransferState.Failed);
                                break;
                            case ENetFileMessage.WrongSeq:
                                _lastErrorMessage = "Sequence number mismatch";
                                _timeoutTimer.Enabled = false;
                                ChangeState(ENetFileTransferState.Failed);
                                break;
                            // Busy refills the retries and returns to the send state without
                            // advancing BytesTransferred, so the same block is resent. Its time
                            // still counts toward TotalTransferTime.
                            case ENetFileMessage.Busy:
                                //Retry
                                _timeoutTimer.Enabled = false;
                                _retriesLeft = 5;
                                long abort = Stopwatch.GetTimestamp();
                                TotalTransferTime = TotalTransferTime.Add(new TimeSpan((abort - _transferStartTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
                                OnStatisticsChanged();
                                ChangeState(BytesTransferred < BytesTotal ? ENetFileTransferState.ReadyToSend : ENetFileTransferState.SendEndOfData);
                                OnReadyToTransfer();
                                break;
                        }
                    }

                    break;

                case ENetFileTransferState.AwaitEndOfDataAcknowledge:
                    // A stream request arriving while end-of-data awaits acknowledgement ends the
                    // transfer in Failed.
                    if (e.Message is ENetStreamRequest)
                    {
                        _timeoutTimer.Enabled = false;
                        ChangeState(ENetFileTransferState.Failed);
                        break;
                    }

                    ENetStreamAck verifyResponse = e.Message as ENetStreamAck;
                    if (verifyResponse == null)
                    {
                        break;
                    }

                    switch (verifyResponse.StatusMessage)
                    {
                        case ENetFileMessage.Ok:
                        case ENetFileMessage.EndOfData:
                            // Both Ok and EndOfData are accepted, but the sequence number must
                            // match the end-of-data message; any other number fails the transfer.
                            if (verifyResponse.SequenceNumber == _currentSequenceNumber)
                            {
                                _timeoutTimer.Enabled = false;

                                long stop = Stopwatch.GetTimestamp();
                                TotalTransferTime = TotalTransferTime.Add(new TimeSpan((stop - _transferStartTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
                                // Set to the full length directly, since the device has confirmed
                                // the whole stream.
                                BytesTransferred = BytesTotal;
                                _currentBlockSize = 0;
                                OnStatisticsChanged();

                                ChangeState(ENetFileTransferState.Completed);
                            }
                            else
                            {
                                _timeoutTimer.Enabled = false;
                                ChangeState(ENetFileTransferState.Failed);
                            }
                            break;
                        case ENetFileMessage.Error:
                            _timeoutTimer.Enabled = false;
                            _lastErrorMessage = "The device did not accept the file. Please verify the target file name and target runlevel.";
                            ChangeState(ENetFileTransferState.Failed);
                            break;
                        case ENetFileMessage.WrongSeq:
                            _timeoutTimer.Enabled = false;
                            _lastErrorMessage = "Sequence number mismatch";
                            ChangeState(ENetFileTransferState.Failed);
                            break;
                        case ENetFileMessage.Busy:
                            //Retry
                            _timeoutTimer.Enabled = false;
                            _retriesLeft = 5;
                            long abort = Stopwatch.GetTimestamp();
                            TotalTransferTime = TotalTransferTime.Add(new TimeSpan((abort - _transferStartTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
                            OnStatisticsChanged();
                            ChangeState(ENetFileTransferState.SendEndOfData);
                            OnReadyToTransfer();
                            break;
                    }
                    break;
            }
        }

        // required to decouple the file transfer and the devices
        internal override void Initialize(IRemoteENetDevice device)
        {
            // Moves the subscription to another device only if it is a RemoteENet2DeviceLegacy;
            // any other device type is ignored.
            var deviceENet2Legacy = device as RemoteENet2DeviceLegacy;

            if (deviceENet2Legacy != null)
            {
                _device.ENet2MessageReceived -= HandleDeviceENet2MessageReceived;
                _device = deviceENet2Legacy;
                // A disposed transfer drops its old subscription but does not subscribe to the new
                // device.
                if (!_isDisposed)
                {
                    _device.ENet2MessageReceived += HandleDeviceENet2MessageReceived;
                }
            }
        }
    }
}
