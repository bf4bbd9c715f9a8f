/*
 * Uploads a byte array to a legacy ENet device as a tagged sequence of messages, driven by one
 * state machine. StartTransfer can first wait a number of one-second ticks. It then either asks
 * the device for the required runlevel or sends a start-transfer message, after which device
 * replies in OnENet2MessageReceived and timeouts in OnTimerElapsed move the state forward or
 * retry. Each step that moves to ReadyToSend or SendEndOfData raises OnReadyToTransfer, and
 * TransferNextBlock then sends the next chunk of up to 1024 bytes, or the end message, and arms
 * the acknowledgement timeout. _state is guarded by _stateLock, while the tag, retry budget and
 * byte counters are shared by the timer and message handlers. Cancelling an active transfer leaves
 * it Failed and disposes the instance.
 */
using System;
using System.Diagnostics;
using System.Timers;

using Torverex.Base.Utils;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Timer = System.Timers.Timer;
using Torverex.Contracts.Internal.EventArgs;

// ReSharper disable InconsistentNaming

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Facilitates data uploaded to an ENet device via the UDP protocol. Supports ENet runlevel checking as well as retrying certain UDP packets.
    /// </summary>
    internal sealed class ENet2FileTransferLegacy : ENetFileTransfer, IDisposable
    {
        /// <summary>
        /// AutoReset is set in the constructor, so this timer fires repeatedly at its current
        /// Interval. Each phase restarts it by turning Enabled off and on around the new Interval:
        /// 1000 ms for the initial wait and the end acknowledgement, 3000 ms for runlevel and
        /// start, and 500 ms for chunk acknowledgements.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// This staging buffer's length caps every chunk at 1024 bytes, so a 2500-byte upload goes
        /// out as chunks of 1024, 1024 and 452 bytes.
        /// </summary>
        private readonly byte[] _buffer = new byte[1024];
        private RemoteENet2DeviceLegacy _remoteDevice;
        /// <summary>
        /// Retry budget decremented on each timer tick. It first counts down the initial-wait
        /// seconds and then counts timeouts. It is reset to 5 after the initial wait, on each
        /// acknowledged chunk and on NotImplemented replies, but not when the runlevel is reached,
        /// so ticks spent waiting for the runlevel reduce those left for the start acknowledgement.
        /// </summary>
        private int _remainingAttempts = 5;
        private bool _disposed;
        private ENetFileTransferState _state = ENetFileTransferState.Idle;
        /// <summary>
        /// Tag is 1 for the start message, is incremented on its acknowledgement and again on each
        /// acknowledged chunk, and replies are matched against it. A resend reuses the current tag,
        /// because the tag only advances on acknowledgement.
        /// </summary>
        private uint _tag;
        private int _blockSize;
        /// <summary>
        /// Stopwatch ticks at the most recent send; each round trip measured from this value is
        /// added to TotalTransferTime.
        /// </summary>
        private long _sendTimestamp;
        private string _lastErrorMessage;
        private readonly object _stateLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ENet2FileTransferLegacy"/> class.
        /// </summary>
        /// <param name="remoteENetDevice">The remote device the data is uploaded to.</param>
        /// <param name="outputFolder">The output folder.</param>
        /// <param name="outputFileName">The output file name.</param>
        /// <param name="inputFileName">The input file name.</param>
        /// <param name="runlevel">The runlevel required for the transfer.</param>
        /// <param name="arePlaybackListDirty">Whether the playback lists are dirty.</param>
        /// <param name="data">The data to transfer.</param>
        /// <param name="scanInterval">The scan interval.</param>
        public ENet2FileTransferLegacy(RemoteENet2DeviceLegacy remoteENetDevice, object outputFolder, string outputFileName, string inputFileName, ENetRunlevel runlevel, bool arePlaybackListDirty, byte[] data, int scanInterval)
            : base(outputFolder, outputFileName, inputFileName, runlevel, arePlaybackListDirty, data, scanInterval)
        {
            if (remoteENetDevice == null)
            {
                throw new ArgumentNullException(KAE.H(39746));
            }
            _remoteDevice = remoteENetDevice;
            BytesTotal = _data.Length;
            // Subscribing here, before any send, lets replies reach the state machine. Dispose and
            // SetRemoteDevice remove this subscription.
            _remoteDevice.ENet2MessageReceived += OnENet2MessageReceived;
            _timer.AutoReset = true;
            _timer.Elapsed += OnTimerElapsed;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // _disposed is set before CancelOperation runs, so CancelOperation's own Dispose(true)
            // call returns here at once instead of recursing.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (disposing)
            {
                // An active transfer is marked Failed here, and if the device had already accepted
                // the start, an end message is sent before the timer and the subscription are
                // released.
                CancelOperation();
                _timer.Dispose();
                _remoteDevice.ENet2MessageReceived -= OnENet2MessageReceived;
            }
        }

        #endregion

        #region overrides

        /// <summary>
        /// Gets the state of the operation.
        /// </summary>
        /// <returns></returns>
        public override ENetFileTransferState GetState()
        {
            // Pairs with the lock in SetState, so the timer thread and the message handler always
            // read a complete state value.
            lock (_stateLock)
            {
                return _state;
            }
        }

        /// <summary>
        /// Called when [start transfer].
        /// </summary>
        public override void StartTransfer()
        {
            // Only an Idle instance can start; any later state, including Completed or Failed,
            // throws.
            if (GetState() != ENetFileTransferState.Idle)
            {
                throw new InvalidOperationException(KAE.H(67251));
            }
            // InitialWaitTime counts one-second ticks. With a value of 3, the timer fires at 1, 2
            // and 3 s, and the third tick goes on to the runlevel check.
            if (InitialWaitTime > 0)
            {
                _remainingAttempts = InitialWaitTime;
                SetState(ENetFileTransferState.InitialWait);
                _timer.Enabled = false;
                _timer.Interval = 1000;
                _timer.Enabled = true;
                return;
            }
            // The cast throws InvalidCastException if the device's configuration is of another
            // type.
            var oDeviceConfiguration = (ENet2DeviceConfigurationLegacy)_remoteDevice.DeviceConfiguration;
            var runlevelDevice = oDeviceConfiguration.CurrentDeviceInfoMessage.GetRunlevel();
            // If the device is not in the required runlevel, it is asked to switch. The start
            // message then waits until a device-info reply reports that runlevel.
            if (runlevelDevice != RequiredRunlevel)
            {
                SetState(ENetFileTransferState.SetRunlevelPending);
                _remoteDevice.SetRunlevel(RequiredRunlevel);
            }
            else
            {
                SetState(ENetFileTransferState.UploadStartPending);
                // Tag 1 marks the start message, and its acknowledgement must reference that tag.
                _tag = 1;
                BytesTransferred = 0;
                TotalTransferTime = new TimeSpan(0);
                OnStatisticsChanged();
                var oStartFileTransferMessage = ENet2MessageCreator.CreateStartFileTransferMessage(_tag, StartFileTransferWriteFlags.PrepareMemory, (uint)_data.Length, FileName);
                _remoteDevice.SendMessage(oStartFileTransferMessage, null);
            }
            // One 3000 ms timeout covers both the runlevel request and the start acknowledgement.
            // Each tick either resends or, once the budget is used up, fails the transfer.
            _timer.Enabled = false;
            _timer.Interval = 3000;
            _timer.Enabled = true;
        }

        /// <summary>
        /// Called when [transfer next block].
        /// </summary>
        public override void TransferNextBlock()
        {
            // Acts only in ReadyToSend or SendEndOfData, the two states set just before
            // OnReadyToTransfer is raised; in any other state the call does nothing.
            switch (GetState())
            {
                case ENetFileTransferState.ReadyToSend:
                    // The chunk size is the buffer length or the bytes remaining, whichever is
                    // smaller. Because BytesTransferred only advances on acknowledgement, a resend
                    // copies the same range again.
                    _blockSize = Math.Min(_buffer.Length, BytesTotal - BytesTransferred);
                    Buffer.BlockCopy(_data, BytesTransferred, _buffer, 0, _blockSize);
                    SetState(ENetFileTransferState.AwaitReceiveAcknowledge);
                    // The timestamp is taken just before sending, so the round trip measured on
                    // acknowledgement includes the send itself.
                    _sendTimestamp = Stopwatch.GetTimestamp();
                    _remoteDevice.SendMessage(ENet2MessageCreator.CreateFileChunkMessage(_tag, (ushort)_blockSize, _buffer), null);
                    _timer.Enabled = false;
                    _timer.Interval = 500;
                    _timer.Enabled = true;
                    break;
                case ENetFileTransferState.SendEndOfData:
                    SetState(ENetFileTransferState.AwaitEndOfDataAcknowledge);
                    _sendTimestamp = Stopwatch.GetTimestamp();
                    // The end message carries the current tag and the full byte count, and its
                    // acknowledgement must reference this same tag.
                    _remoteDevice.SendMessage(ENet2MessageCreator.CreateEndFileTransferMessage(_tag, (uint)BytesTotal, 0), null);
                    _timer.Enabled = false;
                    _timer.Interval = 1000;
                    _timer.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Gets the last error message.
        /// </summary>
        /// <returns></returns>
        public override string GetLastErrorMessage()
        {
            return _lastErrorMessage;
        }

        /// <summary>
        /// Called when [cancel operation].
        /// </summary>
        public override void CancelOperation()
        {
            base.CancelOperation();
            _timer.Enabled = false;
            // Captured before the state becomes Failed, so the switch below can still tell whether
            // the device had accepted a start.
            var oPrevoiusState = GetState();
            if (_state != ENetFileTransferState.Idle && _state != ENetFileTransferState.Completed && _state != ENetFileTransferState.Failed)
            {
                SetState(ENetFileTransferState.Failed);
            }
            // An end message carrying the bytes acknowledged so far is sent only from states
            // reached after the start acknowledgement.
            switch (oPrevoiusState)
            {
                case ENetFileTransferState.AwaitReceiveAcknowledge:
                case ENetFileTransferState.AwaitEndOfDataAcknowledge:
                case ENetFileTransferState.ReadyToSend:
                case ENetFileTransferState.SendEndOfData:
                    var oAbortFileTransferMessage = ENet2MessageCreator.CreateEndFileTransferMessage(_tag, (uint)BytesTransferred, 0);
                    _remoteDevice.SendMessage(oAbortFileTransferMessage, null);
                    break;
            }
            // Cancelling also disposes, which detaches from the device and releases the timer; the
            // disposed flag stops the nested CancelOperation call from repeating this.
            if (!_disposed)
            {
                Dispose(true);
            }
        }

        internal override void SetRemoteDevice(RemoteENetDevice remoteDevice)
        {
            // A device of any other type is ignored, and the current subscription stays as it is.
            var legacyDevice = remoteDevice as RemoteENet2DeviceLegacy;
            if (legacyDevice != null)
            {
                _remoteDevice.ENet2MessageReceived -= OnENet2MessageReceived;
                _remoteDevice = legacyDevice;
                // After disposal, the old subscription is removed but no new one is added, so a
                // disposed transfer receives no replies.
                if (!_disposed)
                {
                    _remoteDevice.ENet2MessageReceived += OnENet2MessageReceived;
                }
            }
        }

        #endregion

        #region private methods

        private void SetState(ENetFileTransferState newState)
        {
            ENetFileTransferState prevState;
            lock (_stateLock)
            {
                // The old and new states are swapped under the lock. The change event is raised
                // outside the lock, and only when the value actually changes, so the lock is not
                // held while handlers run.
                prevState = _state;
                _state = newState;
            }
            if (prevState != newState)
            {
                OnStateChanged(new ValueChangedEventArgs<ENetFileTransferState>(prevState, newState));
            }
        }

        /// <summary>
        /// Each firing is treated as a timeout for whatever the current state is waiting for.
        /// </summary>
        private void OnTimerElapsed(object state, ElapsedEventArgs e)
        {
            switch (GetState())
            {
                case ENetFileTransferState.InitialWait:
                    // Counts down the initial-wait seconds; the transfer proceeds only when the
                    // count reaches zero.
                    if (--_remainingAttempts > 0)
                    {
                        break;
                    }
                    // Refills the budget for the phases that follow and then repeats
                    // StartTransfer's runlevel check.
                    _remainingAttempts = 5;
                    var oDeviceConfiguration = (ENet2DeviceConfigurationLegacy)_remoteDevice.DeviceConfiguration;
                    var runlevelDevice = oDeviceConfiguration.CurrentDeviceInfoMessage.GetRunlevel();
                    if (runlevelDevice != RequiredRunlevel)
                    {
                        SetState(ENetFileTransferState.SetRunlevelPending);
                        _remoteDevice.SetRunlevel(RequiredRunlevel);
                    }
                    else
                    {
                        SetState(ENetFileTransferState.UploadStartPending);
                        _tag = 1;
                        BytesTransferred = 0;
                        TotalTransferTime = new TimeSpan(0);
                        OnStatisticsChanged();
                        var oStartFileTransferMessage = ENet2MessageCreator.CreateStartFileTransferMessage(_tag, StartFileTransferWriteFlags.PrepareMemory, (uint)_data.Length, FileName);
                        _remoteDevice.SendMessage(oStartFileTransferMessage, null);
                    }
                    _timer.Enabled = false;
                    _timer.Interval = 3000;
                    _timer.Enabled = true;
                    break;
                case ENetFileTransferState.SetRunlevelPending:
                    // With 5 attempts left, four more runlevel requests go out at 3 s intervals,
                    // and the fifth tick fails the transfer.
                    if (--_remainingAttempts == 0)
                    {
                        SetState(ENetFileTransferState.Failed);
                        _tag = 0;
                        _remainingAttempts = 5;
                        _timer.Enabled = false;
                    }
                    else
                    {
                        _remoteDevice.SetRunlevel(RequiredRunlevel);
                    }
                    break;
                case ENetFileTransferState.UploadStartPending:
                    if (--_remainingAttempts == 0)
                    {
                        SetState(ENetFileTransferState.Failed);
                        _tag = 0;
                        _remainingAttempts = 5;
                        _timer.Enabled = false;
                    }
                    else
                    {
                        // Resends the start message with the unchanged tag, so a late
                        // acknowledgement still matches.
                        var oStartFileTransferMessage = ENet2MessageCreator.CreateStartFileTransferMessage(_tag, StartFileTransferWriteFlags.PrepareMemory, (uint)BytesTotal, FileName);
                        _remoteDevice.SendMessage(oStartFileTransferMessage, null);
                    }
                    break;
                case ENetFileTransferState.AwaitReceiveAcknowledge:
                    if (--_remainingAttempts == 0)
                    {
                        _timer.Enabled = false;
                        SetState(ENetFileTransferState.Failed);
                    }
                    else
                    {
                        // On a chunk timeout, the state returns to ReadyToSend, or to
                        // SendEndOfData if all bytes are already counted. TransferNextBlock then
                        // resends the same range under the same tag.
                        SetState(BytesTransferred < BytesTotal ? ENetFileTransferState.ReadyToSend : ENetFileTransferState.SendEndOfData);
                        OnReadyToTransfer();
                    }
                    break;
                case ENetFileTransferState.AwaitEndOfDataAcknowledge:
                    if (--_remainingAttempts == 0)
                    {
                        _timer.Enabled = false;
                        SetState(ENetFileTransferState.Failed);
                    }
                    else
                    {
                        // On an end-message timeout, the end message is sent again through
                        // TransferNextBlock.
                        SetState(ENetFileTransferState.SendEndOfData);
                        OnReadyToTransfer();
                    }
                    break;
            }
        }

        private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            // Replies are read according to the current state. A message that does not match what
            // the state awaits is ignored and leaves the timer running.
            switch (GetState())
            {
                case ENetFileTransferState.SetRunlevelPending:
                    // A message that is not device info yields null, which never equals the
                    // required runlevel, so it is skipped.
                    var oRunlevel = (e.Message as ENetDeviceInfo)?.GetRunlevel();
                    if (oRunlevel != RequiredRunlevel)
                    {
                        break;
                    }
                    SetState(ENetFileTransferState.UploadStartPending);
                    _tag = 1;
                    BytesTransferred = 0;
                    TotalTransferTime = new TimeSpan(0);
                    OnStatisticsChanged();
                    var oStartFileTransferMessage = ENet2MessageCreator.CreateStartFileTransferMessage(_tag, StartFileTransferWriteFlags.PrepareMemory, (uint)_data.Length, FileName);
                    _remoteDevice.SendMessage(oStartFileTransferMessage, null);
                    _timer.Enabled = false;
                    _timer.Interval = 3000;
                    _timer.Enabled = true;
                    break;
                case ENetFileTransferState.UploadStartPending:
                    var oStartFileTransferAcknowledgeMessage = e.Message as ResponseMessage;
                    // Only a response that references the start tag counts here; its error code is
                    // not checked.
                    if (oStartFileTransferAcknowledgeMessage == null || oStartFileTransferAcknowledgeMessage.ReferencedTag != _tag)
                    {
                        break;
                    }
                    _timer.Enabled = false;
                    SetState(ENetFileTransferState.ReadyToSend);
                    // After this increment, the first chunk is sent with tag 2.
                    ++_tag;
                    OnReadyToTransfer();
                    break;
                case ENetFileTransferState.AwaitReceiveAcknowledge:
                    var oResponseMessage2 = e.Message as ResponseMessage;
                    var oReceiveFileChunkAcknowledgeMessage = e.Message as ReceiveFileChunkAcknowledge;
                    // A chunk counts as acknowledged only when the message is a
                    // ReceiveFileChunkAcknowledge that references the current tag and is also
                    // either an ErrorMessage or a response with error code zero. Any other
                    // response has its error code examined below.
                    if (e.Message is ErrorMessage || oResponseMessage2 != null && (ushort)oResponseMessage2.ErrorCode == 0)
                    {
                        if (oReceiveFileChunkAcknowledgeMessage != null && oReceiveFileChunkAcknowledgeMessage.ReferencedTag == _tag)
                        {
                            _timer.Enabled = false;
                            _remainingAttempts = 5;
                            var oReceiveFileChunkComplete = Stopwatch.GetTimestamp();
                            // Elapsed Stopwatch ticks divided by ticks per millisecond give whole
                            // milliseconds, and multiplying by 10000 gives TimeSpan ticks. For
                            // example, at a frequency of 10,000,000, 2,500,000 elapsed ticks give
                            // 250 ms, or 2,500,000 TimeSpan ticks.
                            TotalTransferTime = TotalTransferTime.Add(new TimeSpan((oReceiveFileChunkComplete - _sendTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
                            BytesTransferred += _blockSize;
                            _blockSize = 0;
                            ++_tag;
                            OnStatisticsChanged();
                            // For a 2500-byte upload, the acknowledged total goes 1024, 2048,
                            // 2500. The last value equals BytesTotal, so the end message is sent
                            // next.
                            SetState(BytesTransferred < BytesTotal ? ENetFileTransferState.ReadyToSend : ENetFileTransferState.SendEndOfData);
                            OnReadyToTransfer();
                            break;
                        }
                    }
                    if (oResponseMessage2 != null)
                    {
                        switch (oResponseMessage2.ErrorCode)
                        {
                            case ProtocolResponseErrorCode.BadParameter:
                                _lastErrorMessage = KAE.H(67320);
                                _timer.Enabled = false;
                                SetState(ENetFileTransferState.Failed);
                                break;
                            case ProtocolResponseErrorCode.Failure:
                                _lastErrorMessage = KAE.H(67504);
                                _timer.Enabled = false;
                                SetState(ENetFileTransferState.Failed);
                                break;
                            // NotImplemented records the round trip and refills the budget but
                            // advances neither BytesTransferred nor the tag, so the same chunk is
                            // sent again.
                            case ProtocolResponseErrorCode.NotImplemented:
                                _timer.Enabled = false;
                                _remainingAttempts = 5;
                                var oChunkComplete = Stopwatch.GetTimestamp();
                                TotalTransferTime = TotalTransferTime.Add(new TimeSpan((oChunkComplete - _sendTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
                                OnStatisticsChanged();
                                SetState(BytesTransferred < BytesTotal ? ENetFileTransferState.ReadyToSend : ENetFileTransferState.SendEndOfData);
                                OnReadyToTransfer();
                                break;
                        }
                    }
                    break;
                case ENetFileTransferState.AwaitEndOfDataAcknowledge:
                    // Any ErrorMessage fails the end phase at once.
                    if (e.Message is ErrorMessage)
                    {
                        _timer.Enabled = false;
                        SetState(ENetFileTransferState.Failed);
                        break;
                    }
                    var oResponseMessage = e.Message as ResponseMessage;
                    if (oResponseMessage != null)
                    {
                        switch (oResponseMessage.ErrorCode)
                        {
                            case ProtocolResponseErrorCode.DryRunNoError:
                            case ProtocolResponseErrorCode.NoError:
                                // A success code that references a different tag fails the
                                // transfer instead of waiting for a matching reply.
                                if (oResponseMessage.ReferencedTag == _tag)
                                {
                                    _timer.Enabled = false;
                                    var oEndOfDataAcknowledgeTimestamp = Stopwatch.GetTimestamp();
                                    TotalTransferTime = TotalTransferTime.Add(new TimeSpan((oEndOfDataAcknowledgeTimestamp - _sendTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
                                    // BytesTransferred is set straight to the total, so the final
                                    // statistics show the full size.
                                    BytesTransferred = BytesTotal;
                                    _blockSize = 0;
                                    OnStatisticsChanged();
                                    SetState(ENetFileTransferState.Completed);
                                }
                                else
                                {
                                    _timer.Enabled = false;
                                    SetState(ENetFileTransferState.Failed);
                                }
                                break;
                            case ProtocolResponseErrorCode.BadParameter:
                                _timer.Enabled = false;
                                _lastErrorMessage = KAE.H(67320);
                                SetState(ENetFileTransferState.Failed);
                                break;
                            case ProtocolResponseErrorCode.Failure:
                                _timer.Enabled = false;
                                _lastErrorMessage = KAE.H(67504);
                                SetState(ENetFileTransferState.Failed);
                                break;
                            case ProtocolResponseErrorCode.NotImplemented:
                                _timer.Enabled = false;
                                _remainingAttempts = 5;
                                var oNotImplementedTimestamp = Stopwatch.GetTimestamp();
                                TotalTransferTime = TotalTransferTime.Add(new TimeSpan((oNotImplementedTimestamp - _sendTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
                                OnStatisticsChanged();
                                // NotImplemented in this phase causes the end message to be sent
                                // again under the same tag.
                                SetState(ENetFileTransferState.SendEndOfData);
                                OnReadyToTransfer();
                                break;
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
