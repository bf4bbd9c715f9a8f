/*
 * Uploads a byte array as a file to a remote ENet2 device through a state machine. Three sources
 * drive it: caller calls, device messages and an auto-resetting timeout timer. The path is Closed,
 * an optional InitialWait, SetRunlevelPending when the device's runlevel differs, and
 * UploadStartPending for the file open. Blocks then alternate between ReadyToSend and
 * AwaitReceiveAcknowledge. The end goes through SendEndOfData and AwaitEndOfDataAcknowledge to
 * Completed or Failed. The class sends no block by itself: it raises OnReadyToTransfer, and the
 * caller must then call TransferNextBlock. _retriesLeft is the timeout budget of the current step
 * and is refilled whenever a step makes progress.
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
	internal sealed class ENet2FileTransferSympl : ENetFileTransfer, IDisposable
	{
		/// <summary>
		/// Timeout budget per step; a step fails on the timeout that brings the counter to zero.
		/// </summary>
		private const int MaxRetries = 5;
		private readonly object _stateAccess = new object();
		private readonly object _acknowledgeAccess = new object();
		private readonly Timer _timeoutTimer = new Timer();
		/// <summary>
		/// Caps each written block at 1024 bytes.
		/// </summary>
		private readonly byte[] _dataBuffer = new byte[1024];
		private RemoteENet2DeviceSympl _device;
		private bool _isDisposed;
		/// <summary>
		/// In InitialWait this counter is not a retry budget but the number of one-second ticks
		/// left to wait.
		/// </summary>
		private int _retriesLeft = 5;
		private ENetFileTransferState _state;
		/// <summary>
		/// Sequence number 1 is used for the file open; its response bumps it to 2, so data blocks
		/// start at 2.
		/// </summary>
		private uint _currentSequenceNumber;
		/// <summary>
		/// Records which block's bytes are already in the checksum, so resending a block does not
		/// add its bytes twice.
		/// </summary>
		private uint _sequenceNumberCoveredInChecksum;
		private int _currentBlockSize;
		private long _transferStartTimestamp;
		/// <summary>
		/// Sum of every sent data byte; it is compared with the checksum the device returns at end
		/// of data.
		/// </summary>
		private uint _currentChecksum;
		private string _lastErrorMessage;
		/// <summary>
		/// The timer is set to AutoReset so it keeps firing at the current interval until a handler
		/// disables it; each tick costs one retry.
		/// </summary>
		public ENet2FileTransferSympl(RemoteENet2DeviceSympl device, object token, string displayName, string fileName,
			ENetRunlevel requiredRunlevel, bool retryOnError, byte[] data, int initialWaitTime) : base(
			token, displayName, fileName, requiredRunlevel, retryOnError, data, initialWaitTime)
		{
			if (device == null)
				throw new ArgumentNullException("device");
			_device = device;
			BytesTotal = _data.Length;
			_device.ENet2MessageReceived += HandleDeviceENet2MessageReceived;
			_timeoutTimer.AutoReset = true;
			_timeoutTimer.Elapsed += HandleTimeoutTimerElapsed;
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// _isDisposed is set before CancelOperation runs, so CancelOperation's own call back into
		/// Dispose(true) returns at once instead of recursing.
		/// </summary>
		private void Dispose(bool isDisposing)
		{
			if (_isDisposed)
				return;
			_isDisposed = true;
			if (isDisposing)
			{
				CancelOperation();
				_timeoutTimer.Dispose();
				_device.ENet2MessageReceived -= HandleDeviceENet2MessageReceived;
			}
		}
		public override ENetFileTransferState GetState()
		{
			lock (_stateAccess)
				return _state;
		}
		/// <summary>
		/// Only a Closed transfer can start; Completed and Failed also throw here. With
		/// InitialWaitTime 3 the one-second timer decrements to 2, then to 1, and acts on the third
		/// tick, giving a wait of about three seconds.
		/// </summary>
		public override void StartTransfer()
		{
			if (GetState() != ENetFileTransferState.Closed)
				throw new InvalidOperationException("File transfer already in progress.");
			if (InitialWaitTime > 0)
			{
				_retriesLeft = InitialWaitTime;
				ChangeState(ENetFileTransferState.InitialWait);
				_timeoutTimer.Enabled = false;
				_timeoutTimer.Interval = 1000;
				_timeoutTimer.Enabled = true;
			}
			else
			{
				// With no initial wait the runlevel check runs immediately. It either asks the
				// device to switch runlevel or opens the file right away with sequence number 1.
				if (((ENet2DeviceConfigurationSympl) _device.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != RequiredRunlevel)
				{
					ChangeState(ENetFileTransferState.SetRunlevelPending);
					_device.SetRunlevel(RequiredRunlevel);
				}
				else
				{
					ChangeState(ENetFileTransferState.UploadStartPending);
					_currentSequenceNumber = 1;
					BytesTransferred = 0;
					_currentChecksum = 0;
					TotalTransferTime = new TimeSpan(0);
					OnStatisticsChanged();
					_device.SendSecureMessage(ENet2MessageCreator.CreateENetECubeFileOpen(_currentSequenceNumber,
						ENetECubeFileCommand.FileWrite, (uint)BytesTotal, FileName));
				}
				// A five-second timeout covers both the runlevel change and the file open reply.
				_timeoutTimer.Enabled = false;
				_timeoutTimer.Interval = 5000;
				_timeoutTimer.Enabled = true;
			}
		}
		/// <summary>
		/// Acts only in ReadyToSend or SendEndOfData; calls in any other state are ignored.
		/// </summary>
		public override void TransferNextBlock()
		{
			switch (GetState())
			{
				case ENetFileTransferState.ReadyToSend:
				{
					// Example: a 2500-byte file is sent as blocks of 1024, 1024 and 452 bytes, as
					// BytesTransferred advances on each Ok.
					_currentBlockSize = Math.Min(_dataBuffer.Length, BytesTotal - BytesTransferred);
					Buffer.BlockCopy(_data, BytesTransferred, _dataBuffer, 0, _currentBlockSize);
					// A resend of the same sequence number skips both the checksum sum and the
					// retry refill, so repeated timeouts keep consuming the same budget.
					if (_sequenceNumberCoveredInChecksum != _currentSequenceNumber)
					{
						for (var i = 0; i < _currentBlockSize; i++)
							_currentChecksum += _dataBuffer[i];
						_sequenceNumberCoveredInChecksum = _currentSequenceNumber;
						_retriesLeft = MaxRetries;
					}
					ChangeState(ENetFileTransferState.AwaitReceiveAcknowledge);
					_transferStartTimestamp = Stopwatch.GetTimestamp();
					_device.SendSecureMessage(ENet2MessageCreator.CreateENetECubeFileWrite(_currentSequenceNumber,
						(ushort)_currentBlockSize, _dataBuffer));
					_timeoutTimer.Enabled = false;
					// The first data block (sequence 2) gets 2500 ms to be acknowledged; every
					// later block gets 500 ms.
					_timeoutTimer.Interval = _currentSequenceNumber == 2 ? 2500 : 500;
					_timeoutTimer.Enabled = true;
					break;
				}
				case ENetFileTransferState.SendEndOfData:
				{
					ChangeState(ENetFileTransferState.AwaitEndOfDataAcknowledge);
					_transferStartTimestamp = Stopwatch.GetTimestamp();
					// The end-of-data message carries the total size and the accumulated checksum
					// for the device to compare.
					_device.SendSecureMessage(ENet2MessageCreator.CreateENetECubeFileEndOfData(_currentSequenceNumber,
						(uint)BytesTotal, _currentChecksum));
					_timeoutTimer.Enabled = false;
					_timeoutTimer.Interval = 1000;
					_timeoutTimer.Enabled = true;
					break;
				}
			}
		}
		public override string GetLastErrorMessage()
		{
			return _lastErrorMessage;
		}
		public override void CancelOperation()
		{
			base.CancelOperation();
			_timeoutTimer.Enabled = false;
			// The state is captured before it is forced to Failed, so the switch below
			// still sees whether data was in flight.
			var previousState = GetState();
			if (_state != ENetFileTransferState.Closed &&
			    _state != ENetFileTransferState.Completed &&
			    _state != ENetFileTransferState.Failed)
				ChangeState(ENetFileTransferState.Failed);
			// If the transfer was in its data phase, the device gets an end-of-data message with
			// the bytes sent so far and a zero checksum. The object then disposes itself, which
			// stops the timer and unsubscribes from device messages.
			switch (previousState)
			{
				case ENetFileTransferState.ReadyToSend:
				case ENetFileTransferState.AwaitEndOfDataAcknowledge:
				case ENetFileTransferState.AwaitReceiveAcknowledge:
				case ENetFileTransferState.SendEndOfData:
				{
					_device.SendSecureMessage(ENet2MessageCreator.CreateENetECubeFileEndOfData(_currentSequenceNumber,
						(uint)BytesTransferred, 0));
					break;
				}
			}
			if (!_isDisposed)
				Dispose(true);
		}
		/// <summary>
		/// Moves the message subscription to a new device instance and refills the retry budget.
		/// Devices of any other type are ignored.
		/// </summary>
		internal override void Initialize(IRemoteENetDevice device)
		{
			if (device is RemoteENet2DeviceSympl remoteDevice)
			{
				_device.ENet2MessageReceived -= HandleDeviceENet2MessageReceived;
				_device = remoteDevice;
				_device.ENet2MessageReceived += HandleDeviceENet2MessageReceived;
				_retriesLeft = MaxRetries;
			}
		}
		/// <summary>
		/// The swap is done under the lock, but the change event is raised after it is released. No
		/// event fires when the state does not change.
		/// </summary>
		private void ChangeState(ENetFileTransferState newState)
		{
			ENetFileTransferState previousState;
			lock (_stateAccess)
			{
				previousState = _state;
				_state = newState;
			}
			if (previousState != newState)
				OnStateChanged(new ValueChangedEventArgs<ENetFileTransferState>(previousState, newState));
		}
		/// <summary>
		/// Each tick spends one retry of whatever step is current. A step that reaches zero fails
		/// and stops the timer, except InitialWait, which then moves on.
		/// </summary>
		private void HandleTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
		{
			var state = GetState();
			switch (state)
			{
				case ENetFileTransferState.InitialWait:
				{
					if (--_retriesLeft > 0)
						return;
					_retriesLeft = MaxRetries;

					// After the initial wait the same runlevel-or-open decision as in
					// StartTransfer is made, with a fresh retry budget.
					if (((ENet2DeviceConfigurationSympl) _device.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != RequiredRunlevel)
					{
						ChangeState(ENetFileTransferState.SetRunlevelPending);
						_device.SetRunlevel(RequiredRunlevel);
					}
					else
					{
						ChangeState(ENetFileTransferState.UploadStartPending);
						_currentSequenceNumber = 1;
						BytesTransferred = 0;
						_currentChecksum = 0;
						TotalTransferTime = new TimeSpan(0);
						OnStatisticsChanged();
						_device.SendSecureMessage(ENet2MessageCreator.CreateENetECubeFileOpen(_currentSequenceNumber,
							ENetECubeFileCommand.FileWrite, (uint)BytesTotal, FileName));
					}
					_timeoutTimer.Enabled = false;
					_timeoutTimer.Interval = 5000;
					_timeoutTimer.Enabled = true;
					break;
				}
				case ENetFileTransferState.SetRunlevelPending:
				{
					// Starting from a full budget of 5, the runlevel request is resent on four
					// ticks, and the fifth tick fails the transfer.
					if (--_retriesLeft != 0)
					{
						_device.SetRunlevel(RequiredRunlevel);
						return;
					}
					ChangeState(ENetFileTransferState.Failed);
					// A failed start clears the sequence numbers so that block 2's checksum will
					// be counted on a later attempt.
					_currentSequenceNumber = 0;
					_sequenceNumberCoveredInChecksum = 0;
					_retriesLeft = MaxRetries;
					_timeoutTimer.Enabled = false;
					break;
				}
				case ENetFileTransferState.UploadStartPending:
				{
					if (--_retriesLeft != 0)
					{
						// The file open is resent with the same sequence number 1 on each tick
						// until the budget runs out.
						_device.SendSecureMessage(ENet2MessageCreator.CreateENetECubeFileOpen(_currentSequenceNumber,
							ENetECubeFileCommand.FileWrite, (uint)BytesTotal, FileName));
						return;
					}
					ChangeState(ENetFileTransferState.Failed);
					_currentSequenceNumber = 0;
					_sequenceNumberCoveredInChecksum = 0;
					_retriesLeft = MaxRetries;
					_timeoutTimer.Enabled = false;
					break;
				}
				case ENetFileTransferState.AwaitReceiveAcknowledge:
				{
					// The block's reply and this timeout can come at once on two threads; only
					// the first of them, under the lock, acts on the block.
					lock (_acknowledgeAccess)
					{
						if (GetState() != ENetFileTransferState.AwaitReceiveAcknowledge)
							break;
						if (--_retriesLeft != 0)
						{
							// Going back to ReadyToSend without advancing the sequence number
							// makes TransferNextBlock resend the same block.
							ChangeState(BytesTransferred >= BytesTotal
								? ENetFileTransferState.SendEndOfData
								: ENetFileTransferState.ReadyToSend);
							OnReadyToTransfer();
						}
						else
						{
							_timeoutTimer.Enabled = false;
							ChangeState(ENetFileTransferState.Failed);
						}
					}
					break;
				}
				// On timeout the state goes back to SendEndOfData, so the caller's next
				// TransferNextBlock resends the end-of-data message.
				case ENetFileTransferState.AwaitEndOfDataAcknowledge:
				{
					if (--_retriesLeft != 0)
					{
						ChangeState(ENetFileTransferState.SendEndOfData);
						OnReadyToTransfer();
					}
					else
					{
						_timeoutTimer.Enabled = false;
						ChangeState(ENetFileTransferState.Failed);
					}
					break;
				}
			}
		}
		/// <summary>
		/// Each device message is checked against the current state; message types that do not fit
		/// the state are ignored and left to the timeout.
		/// </summary>
		private void HandleDeviceENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
		{
			var state = GetState();
			switch (state)
			{
				case ENetFileTransferState.SetRunlevelPending:
				{
					// The runlevel counts as reached only when a device info message reports the
					// required one; any other message keeps waiting.
					if ((e.Message as ENetDeviceInfo)?.GetRunlevel() == RequiredRunlevel)
					{
						ChangeState(ENetFileTransferState.UploadStartPending);
						_currentSequenceNumber = 1;
						_retriesLeft = MaxRetries;
						BytesTransferred = 0;
						_currentChecksum = 0;
						TotalTransferTime = new TimeSpan(0);
						OnStatisticsChanged();
						_device.SendSecureMessage(ENet2MessageCreator.CreateENetECubeFileOpen(_currentSequenceNumber,
							ENetECubeFileCommand.FileWrite, (uint)BytesTotal, FileName));
						_timeoutTimer.Enabled = false;
						_timeoutTimer.Interval = 5000;
						_timeoutTimer.Enabled = true;
					}
					break;
				}
				case ENetFileTransferState.UploadStartPending:
				{
					if (e.Message is ENetECubeFileOpenResponse)
					{
						_timeoutTimer.Enabled = false;
						_retriesLeft = MaxRetries;
						ChangeState(ENetFileTransferState.ReadyToSend);
						// Moves from the open's sequence number 1 to 2 for the first data block.
						_currentSequenceNumber++;
						OnReadyToTransfer();
					}
					break;
				}
				case ENetFileTransferState.AwaitReceiveAcknowledge:
				{
					lock (_acknowledgeAccess)
					{
						if (e.Message is ENetECubeFileWriteResponse writeResult && GetState() == ENetFileTransferState.AwaitReceiveAcknowledge)
						{
							switch (writeResult.Message)
							{
								case ENetECubeFileMessage.Ok:
								{
									// An Ok for any other sequence number is ignored, so only the
									// timeout can resend or fail the block.
									if (writeResult.TransferSequenceNumber != _currentSequenceNumber)
										break;
									_timeoutTimer.Enabled = false;
									_retriesLeft = MaxRetries;
									var timestamp = Stopwatch.GetTimestamp();
									// The elapsed Stopwatch ticks are converted to whole
									// milliseconds, then to TimeSpan ticks. Example: with
									// Frequency 10,000,000 and 25,000 elapsed ticks, 25,000 /
									// 10,000 gives 2 ms, which adds 20,000 TimeSpan ticks.
									TotalTransferTime = TotalTransferTime.Add(new TimeSpan(
										((timestamp - _transferStartTimestamp) /
										 (Stopwatch.Frequency / 1000)) *
										TimeSpan.TicksPerMillisecond));
									BytesTransferred += _currentBlockSize;
									_currentBlockSize = 0;
									_currentSequenceNumber++;
									OnStatisticsChanged();
									ChangeState(BytesTransferred >= BytesTotal ? ENetFileTransferState.SendEndOfData : ENetFileTransferState.ReadyToSend);
									OnReadyToTransfer();
									return;
								}
								case ENetECubeFileMessage.Error:
								{
									_timeoutTimer.Enabled = false;
									_lastErrorMessage =
										"The device did not accept the file. Please verify the target file name and target runlevel.";
									ChangeState(ENetFileTransferState.Failed);
									return;
								}
								case ENetECubeFileMessage.WrongSeq:
								{
									_timeoutTimer.Enabled = false;
									_lastErrorMessage = "Sequence number mismatch";
									ChangeState(ENetFileTransferState.Failed);
									return;
								}
								// Busy keeps the sequence number and block size but refills the
								// budget. The same block is then resent without its bytes being
								// summed again.
								case ENetECubeFileMessage.Busy:
								{
									_timeoutTimer.Enabled = false;
									_retriesLeft = MaxRetries;
									var timestamp = Stopwatch.GetTimestamp();
									TotalTransferTime = TotalTransferTime.Add(new TimeSpan(
										((timestamp - _transferStartTimestamp) /
										 (Stopwatch.Frequency / 1000)) *
										TimeSpan.TicksPerMillisecond));
									OnStatisticsChanged();
									ChangeState(BytesTransferred >= BytesTotal ? ENetFileTransferState.SendEndOfData : ENetFileTransferState.ReadyToSend);
									OnReadyToTransfer();
									return;
								}
							}
						}
					}
					break;
				}
				case ENetFileTransferState.AwaitEndOfDataAcknowledge:
				{
					// Any end-of-data reply completes the statistics: BytesTransferred is set to
					// the total whatever the outcome.
					if (e.Message is ENetECubeFileEndOfData eof)
					{
						_timeoutTimer.Enabled = false;
						var timestamp = Stopwatch.GetTimestamp();
						TotalTransferTime = TotalTransferTime.Add(new TimeSpan(
							((timestamp - _transferStartTimestamp) /
							 (Stopwatch.Frequency / 1000)) *
							TimeSpan.TicksPerMillisecond));
						BytesTransferred = BytesTotal;
						_currentBlockSize = 0;
						OnStatisticsChanged();
						// Success needs both an Ok reply and an equal checksum. An error message
						// is set only for a checksum mismatch, so a non-Ok reply with a matching
						// checksum fails with the previous message.
						if (eof.Message != ENetECubeFileMessage.Ok ||
						    _currentChecksum != eof.Checksum)
						{
							if (_currentChecksum != eof.Checksum)
								_lastErrorMessage =
									$"Checksum error: expected 0x{_currentChecksum:X}, received 0x{eof.Checksum:X}";
							ChangeState(ENetFileTransferState.Failed);
						}
						else
							ChangeState(ENetFileTransferState.Completed);
					}
					break;
				}
				default:
					return;
			}
		}
	}
}
