/*
 * Uploads a byte array to an ENet2 device as a state machine: an optional wait, a runlevel change
 * if needed, an InitFile invitation, data packets of up to 1024 bytes that the device acknowledges
 * one by one, and then a file end carrying a byte-sum checksum that the device must echo back.
 * Outgoing steps come from StartTransfer, TransferNextBlock and the repeating timer. Replies
 * arrive through the device's ENet2MessageReceived event. Both paths share the state,
 * packetNumber, retryCount, checksum and the transfer statistics. Every wait re-arms the timer,
 * and when retryCount counts down to zero the transfer is aborted. StartTransfer must be called
 * while the state is still Initializing.
 */
using Timer = System.Timers.Timer;
namespace Torverex.Devices.ENet.Management
{
    using System;
    using System.Diagnostics;
    using System.Timers;
    using Torverex.Contracts.Internal.EventArgs;
    using Torverex.Devices.Contracts.Internal.Enet.Management;
    using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
    using Torverex.Devices.Contracts.Internal.Enet.Protocol;
    using Torverex.Devices.ENet.Protocol;

    /// <summary>
    /// Uploads the file as a state machine, driven by timer ticks and by messages from the device.
    /// Both can arrive on different threads. The state field is read and written under the state
    /// lock, and the data acknowledge handling of both threads runs under a second lock.
    /// </summary>
    internal sealed class ENet2FileTransfer : ENetFileTransfer, IDisposable
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// Serializes acknowledge handling in the DataAcknowledge state, so the timer and an
        /// arriving acknowledge never both act on the same pending packet.
        /// </summary>
        private readonly object ackSyncRoot = new object();
        private readonly Timer timer = new Timer();
        /// <summary>
        /// Staging area for one data packet, so its length of 1024 sets the largest block sent per
        /// packet.
        /// </summary>
        private readonly byte[] buffer = new byte[1024];
        private RemoteENet2DeviceSympl remoteDevice;
        private bool disposed;
        private ENetFileTransferState state;
        /// <summary>
        /// Packet 1 is the InitFile command, so data packets start at 2; the number advances only
        /// on an invitation acknowledge or a successful data acknowledge.
        /// </summary>
        private uint packetNumber;
        /// <summary>
        /// Records which packet's bytes were last added to the checksum, so a resend of the same
        /// packet neither adds them again nor resets the retry budget.
        /// </summary>
        private uint lastChecksummedPacketNumber;
        /// <summary>
        /// Timeouts left before aborting. In the Waiting state it counts the one-second ticks left
        /// instead.
        /// </summary>
        private int retryCount = 5;
        private int blockLength;
        private long sendTimestamp;
        /// <summary>
        /// Sum of all data bytes sent, kept as a uint and compared with the checksum in the
        /// device's finish acknowledge.
        /// </summary>
        private uint checksum;
        private string lastErrorMessage;

        public ENet2FileTransfer(RemoteENet2DeviceSympl remoteDevice, object fileIdentifier, string sourceName, string targetName, ENetRunlevel requiredRunlevel, bool setRequiredRunlevel, byte[] data, int initialWaitTime)
            : base(fileIdentifier, sourceName, targetName, requiredRunlevel, setRequiredRunlevel, data, initialWaitTime)
        {
            if (remoteDevice == null)
            {
                throw new ArgumentNullException("remoteDevice");
            }

            this.remoteDevice = remoteDevice;
            // BytesTotal is fixed to the full payload length, and the InitFile and FileEnd
            // messages both send it.
            this.BytesTotal = this._data.Length;

            this.remoteDevice.ENet2MessageReceived += this.OnENet2MessageReceived;

            this.timer.AutoReset = true;
            this.timer.Elapsed += this.OnTimerElapsed;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Dispose sets disposed before calling CancelOperation, so the CancelOperation call
            // nested inside it does not call Dispose again.
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            if (disposing)
            {
                this.CancelOperation();
                this.timer.Dispose();
                this.remoteDevice.ENet2MessageReceived -= this.OnENet2MessageReceived;
            }
        }

        public override ENetFileTransferState GetState()
        {
            lock (this.syncRoot)
            {
                return this.state;
            }
        }

        public override void StartTransfer()
        {
            // Only a fresh transfer may start. A transfer that was aborted, finished or already
            // started throws.
            if (this.GetState() != ENetFileTransferState.Initializing)
            {
                throw new InvalidOperationException();
            }

            if (this.InitialWaitTime > 0)
            {
                // retryCount is reused as a seconds countdown. With InitialWaitTime 3, the
                // one-second ticks take it to 2, 1 and then 0, and the run continues on the third
                // tick.
                this.retryCount = this.InitialWaitTime;
                this.SetState(ENetFileTransferState.Waiting);
                this.timer.Enabled = false;
                this.timer.Interval = 1000;
                this.timer.Enabled = true;
                return;
            }

            // When the device's last reported runlevel differs, a runlevel request is sent first
            // and the invitation follows once a DeviceInfo reports the required runlevel.
            if (((ENet2DeviceConfigurationSympl)this.remoteDevice.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != this.RequiredRunlevel)
            {
                this.SetState(ENetFileTransferState.SetRunlevel);
                this.remoteDevice.SetRunlevel(this.RequiredRunlevel);
            }
            else
            {
                this.SetState(ENetFileTransferState.Invitation);
                this.packetNumber = 1;
                this.BytesTransferred = 0;
                this.checksum = 0;
                this.TotalTransferTime = new TimeSpan(0);
                this.OnStatisticsChanged();
                this.remoteDevice.SendMessage(ENet2MessageCreator.CreateFileCommand(this.packetNumber, ENet2FileCommand.InitFile, (uint)this.BytesTotal, this.FileName), null);
            }

            // Three seconds is the timeout for both the runlevel request and the invitation, and
            // each expiry spends one retry.
            this.timer.Enabled = false;
            this.timer.Interval = 3000;
            this.timer.Enabled = true;
        }

        public override void TransferNextBlock()
        {
            switch (this.GetState())
            {
                case ENetFileTransferState.Data:
                    // With BytesTotal 2500 the blocks are 1024, 1024 and 452 bytes. After the
                    // third acknowledge BytesTransferred reaches 2500, and the state moves to
                    // Finish.
                    this.blockLength = Math.Min(this.buffer.Length, this.BytesTotal - this.BytesTransferred);
                    Buffer.BlockCopy(this._data, this.BytesTransferred, this.buffer, 0, this.blockLength);
                    // After a timeout or a DataError the same packetNumber comes back here. This
                    // guard keeps the checksum from counting the block twice, and it lets the
                    // retry budget keep counting down instead of resetting.
                    if (this.lastChecksummedPacketNumber != this.packetNumber)
                    {
                        for (int i = 0; i < this.blockLength; i++)
                        {
                            this.checksum += this.buffer[i];
                        }

                        this.retryCount = 5;
                    }

                    this.lastChecksummedPacketNumber = this.packetNumber;

                    // The state changes before the send, so an acknowledge that arrives quickly on
                    // another thread already finds DataAcknowledge.
                    this.SetState(ENetFileTransferState.DataAcknowledge);
                    this.sendTimestamp = Stopwatch.GetTimestamp();
                    this.remoteDevice.SendMessage(ENet2MessageCreator.CreateFileData(this.packetNumber, (ushort)this.blockLength, this.buffer), null);
                    this.timer.Enabled = false;
                    // Packet 2 is the first data packet and gets a 2500 ms timeout. Later packets
                    // get 500 ms.
                    this.timer.Interval = this.packetNumber == 2 ? 2500 : 500;
                    this.timer.Enabled = true;
                    break;
                case ENetFileTransferState.Finish:
                    this.SetState(ENetFileTransferState.FinishAcknowledge);
                    this.sendTimestamp = Stopwatch.GetTimestamp();
                    // FileEnd carries the next unused packet number, the total length and the
                    // accumulated checksum.
                    this.remoteDevice.SendMessage(ENet2MessageCreator.CreateFileEnd(this.packetNumber, (uint)this.BytesTotal, this.checksum), null);
                    this.timer.Enabled = false;
                    this.timer.Interval = 1000;
                    this.timer.Enabled = true;
                    break;
            }
        }

        public override string GetLastErrorMessage()
        {
            return this.lastErrorMessage;
        }

        public override void CancelOperation()
        {
            base.CancelOperation();
            this.timer.Enabled = false;
            // The state is captured before it is set to Aborted, so the check below still sees the
            // phase that was active when the cancel began.
            var state = this.GetState();
            if (this.state != ENetFileTransferState.Initializing && this.state != ENetFileTransferState.Finished && this.state != ENetFileTransferState.Aborted)
            {
                this.SetState(ENetFileTransferState.Aborted);
            }

            // This test relies on the declared enum order. If the cancel came during the data or
            // finish phases, the device is sent a FileEnd with the bytes acknowledged so far and a
            // zero checksum.
            if (state >= ENetFileTransferState.Data && state <= ENetFileTransferState.FinishAcknowledge)
            {
                this.remoteDevice.SendMessage(ENet2MessageCreator.CreateFileEnd(this.packetNumber, (uint)this.BytesTransferred, 0), null);
            }

            // A cancel always tears the transfer down, so a cancelled instance cannot be started
            // again.
            if (!this.disposed)
            {
                this.Dispose(true);
            }
        }

        internal override void UpdateRemoteDevice(IRemoteENetDevice remoteDevice)
        {
            // A device of any other kind is ignored, and the current subscription stays in place.
            var remoteENet2 = remoteDevice as RemoteENet2DeviceSympl;
            if (remoteENet2 != null)
            {
                // The handler is moved from the old device to the new one, so replies are taken
                // from only one device. The retries are reset for the new connection.
                this.remoteDevice.ENet2MessageReceived -= this.OnENet2MessageReceived;
                this.remoteDevice = remoteENet2;
                this.remoteDevice.ENet2MessageReceived += this.OnENet2MessageReceived;
                this.retryCount = 5;
            }
        }

        private void SetState(ENetFileTransferState val)
        {
            ENetFileTransferState oldState;
            lock (this.syncRoot)
            {
                oldState = this.state;
                this.state = val;
            }

            // StateChanged is raised outside the lock, and only for a real change, so setting the
            // same state twice raises no event.
            if (oldState != val)
            {
                this.OnStateChanged(new ValueChangedEventArgs<ENetFileTransferState>(oldState, val));
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs args)
        {
            var state = this.GetState();
            if (state == ENetFileTransferState.Waiting)
            {
                // Each tick in Waiting takes one off the countdown. The run goes on only when the
                // countdown reaches zero, and the counter is then set back to the normal five
                // retries.
                if (--this.retryCount > 0)
                {
                    return;
                }

                this.retryCount = 5;

                if (((ENet2DeviceConfigurationSympl)this.remoteDevice.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != this.RequiredRunlevel)
                {
                    this.SetState(ENetFileTransferState.SetRunlevel);
                    this.remoteDevice.SetRunlevel(this.RequiredRunlevel);
                }
                else
                {
                    this.SetState(ENetFileTransferState.Invitation);
                    this.packetNumber = 1;
                    this.BytesTransferred = 0;
                    this.checksum = 0;
                    this.TotalTransferTime = new TimeSpan(0);
                    this.OnStatisticsChanged();
                    this.remoteDevice.SendMessage(ENet2MessageCreator.CreateFileCommand(this.packetNumber, ENet2FileCommand.InitFile, (uint)this.BytesTotal, this.FileName), null);
                }

                this.timer.Enabled = false;
                this.timer.Interval = 3000;
                this.timer.Enabled = true;
            }
            else if (state == ENetFileTransferState.SetRunlevel)
            {
                // A timeout resends the runlevel request until the fifth timeout, which aborts
                // without an error message.
                if (--this.retryCount != 0)
                {
                    this.remoteDevice.SetRunlevel(this.RequiredRunlevel);
                }
                else
                {
                    this.SetState(ENetFileTransferState.Aborted);
                    this.packetNumber = 0;
                    this.lastChecksummedPacketNumber = 0;
                    this.retryCount = 5;
                    this.timer.Enabled = false;
                }
            }
            else if (state == ENetFileTransferState.Invitation)
            {
                // The invitation is resent with the same packet number 1. The fifth timeout
                // without an acknowledge aborts the transfer.
                if (--this.retryCount != 0)
                {
                    this.remoteDevice.SendMessage(ENet2MessageCreator.CreateFileCommand(this.packetNumber, ENet2FileCommand.InitFile, (uint)this.BytesTotal, this.FileName), null);
                }
                else
                {
                    this.SetState(ENetFileTransferState.Aborted);
                    this.packetNumber = 0;
                    this.lastChecksummedPacketNumber = 0;
                    this.retryCount = 5;
                    this.timer.Enabled = false;
                }
            }
            else if (state == ENetFileTransferState.DataAcknowledge)
            {
                lock (this.ackSyncRoot)
                {
                    // The state is checked again under the lock because an acknowledge may have
                    // moved it on after the check above. In that case the timeout is stale and is
                    // ignored.
                    if (this.GetState() != ENetFileTransferState.DataAcknowledge)
                    {
                        return;
                    }

                    if (--this.retryCount != 0)
                    {
                        // A timeout goes back to Data with the same packetNumber and
                        // BytesTransferred, so the same block is sent again. Finish is chosen here
                        // only if all bytes were already counted as sent.
                        this.SetState(this.BytesTransferred >= this.BytesTotal ? ENetFileTransferState.Finish : ENetFileTransferState.Data);
                        this.OnReadyToTransfer();
                    }
                    else
                    {
                        this.timer.Enabled = false;
                        this.SetState(ENetFileTransferState.Aborted);
                    }
                }
            }
            else if (state == ENetFileTransferState.FinishAcknowledge)
            {
                // A missing finish acknowledge makes the FileEnd go out again, until the fifth
                // timeout aborts.
                if (--this.retryCount != 0)
                {
                    this.SetState(ENetFileTransferState.Finish);
                    this.OnReadyToTransfer();
                }
                else
                {
                    this.timer.Enabled = false;
                    this.SetState(ENetFileTransferState.Aborted);
                }
            }
        }

        private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs args)
        {
            var state = this.GetState();
            if (state == ENetFileTransferState.SetRunlevel)
            {
                var deviceInfo = args.Message as ENetDeviceInfo;
                // Any other message is ignored, and the pending runlevel timeout keeps counting.
                if (deviceInfo != null && deviceInfo.GetRunlevel() == this.RequiredRunlevel)
                {
                    this.SetState(ENetFileTransferState.Invitation);
                    this.packetNumber = 1;
                    this.BytesTransferred = 0;
                    this.checksum = 0;
                    this.TotalTransferTime = new TimeSpan(0);
                    this.OnStatisticsChanged();
                    this.remoteDevice.SendMessage(ENet2MessageCreator.CreateFileCommand(this.packetNumber, ENet2FileCommand.InitFile, (uint)this.BytesTotal, this.FileName), null);
                    this.timer.Enabled = false;
                    this.timer.Interval = 3000;
                    this.timer.Enabled = true;
                    this.retryCount = 5;
                }
            }
            else if (state == ENetFileTransferState.Invitation)
            {
                if (args.Message is ENet2FileInvitationAcknowledge)
                {
                    this.timer.Enabled = false;
                    this.SetState(ENetFileTransferState.Data);
                    // This moves packetNumber from 1 to 2, the first data packet.
                    this.packetNumber++;
                    this.OnReadyToTransfer();
                }
            }
            else if (state == ENetFileTransferState.DataAcknowledge)
            {
                var dataAcknowledge = args.Message as ENet2FileDataAcknowledge;
                lock (this.ackSyncRoot)
                {
                    // The message is only checked once inside the lock, so it waits for any
                    // timeout handling that is running. An acknowledge that arrives after the
                    // state has moved on is dropped.
                    if (dataAcknowledge != null && this.GetState() == ENetFileTransferState.DataAcknowledge)
                    {
                        switch (dataAcknowledge.ErrorCode)
                        {
                            // A success for any other packet number matches no case. The timer
                            // keeps running, and a timeout will resend the current block.
                            case ENetFileTransferErrorCode.Success when dataAcknowledge.AcknowledgedPacketNumber == this.packetNumber:
                                long timestamp;
                                this.timer.Enabled = false;
                                this.retryCount = 5;
                                timestamp = Stopwatch.GetTimestamp();
                                // The tick difference divided by ticks per millisecond gives whole
                                // milliseconds, and multiplying by 10000 gives TimeSpan ticks. At
                                // a frequency of 10,000,000, a difference of 2,503,000 ticks gives
                                // 250 ms, because the division truncates.
                                this.TotalTransferTime = this.TotalTransferTime.Add(new TimeSpan(((timestamp - this.sendTimestamp) / (Stopwatch.Frequency / 1000)) * 10000));
                                this.BytesTransferred += this.blockLength;
                                this.blockLength = 0;
                                this.packetNumber++;
                                this.OnStatisticsChanged();
                                this.SetState(this.BytesTransferred >= this.BytesTotal ? ENetFileTransferState.Finish : ENetFileTransferState.Data);
                                this.OnReadyToTransfer();
                                break;
                            case ENetFileTransferErrorCode.InvalidAcknowledgedPacketNumber:
                                this.timer.Enabled = false;
                                this.lastErrorMessage = "Invalid acknowledged packet number.";
                                this.SetState(ENetFileTransferState.Aborted);
                                break;
                            case ENetFileTransferErrorCode.FlaskWriteError:
                                this.timer.Enabled = false;
                                this.lastErrorMessage = "Flask write error.";
                                this.SetState(ENetFileTransferState.Aborted);
                                break;
                            // A DataError counts the elapsed time but not the bytes. packetNumber
                            // stays the same, so the block is resent with a fresh retry budget.
                            case ENetFileTransferErrorCode.DataError:
                                this.timer.Enabled = false;
                                this.retryCount = 5;
                                timestamp = Stopwatch.GetTimestamp();
                                this.TotalTransferTime = this.TotalTransferTime.Add(new TimeSpan(((timestamp - this.sendTimestamp) / (Stopwatch.Frequency / 1000)) * 10000));
                                this.OnStatisticsChanged();
                                this.SetState(this.BytesTransferred >= this.BytesTotal ? ENetFileTransferState.Finish : ENetFileTransferState.Data);
                                this.OnReadyToTransfer();
                                break;
                        }
                    }
                }
            }
            else if (state == ENetFileTransferState.FinishAcknowledge)
            {
                var finishAcknowledge = args.Message as ENet2FileFinishAcknowledge;
                if (finishAcknowledge != null)
                {
                    this.timer.Enabled = false;
                    long timestamp;
                    timestamp = Stopwatch.GetTimestamp();
                    this.TotalTransferTime = this.TotalTransferTime.Add(new TimeSpan(((timestamp - this.sendTimestamp) / (Stopwatch.Frequency / 1000)) * 10000));
                    // BytesTransferred is set to the total whether or not the finish is accepted.
                    this.BytesTransferred = this.BytesTotal;
                    this.blockLength = 0;
                    this.OnStatisticsChanged();
                    // Finished needs both a success code and a matching checksum. Without either,
                    // the transfer is aborted, and an error message is recorded only when the
                    // checksums differ.
                    if (finishAcknowledge.ErrorCode == ENetFileTransferErrorCode.Success && this.checksum == finishAcknowledge.Checksum)
                    {
                        this.SetState(ENetFileTransferState.Finished);
                    }
                    else
                    {
                        if (this.checksum != finishAcknowledge.Checksum)
                        {
                            this.lastErrorMessage = string.Format("Checksums differ - local:\t{0} remote:\t{1}", this.checksum, finishAcknowledge.Checksum);
                        }

                        this.SetState(ENetFileTransferState.Aborted);
                    }
                }
            }
        }
    }
}
