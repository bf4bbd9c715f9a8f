/*
 * Uploads a byte array to a remote ENet2 device as a state machine driven by two inputs: replies
 * from the device through OnMessageReceived, and timeouts from a repeating timer through
 * OnTimerElapsed. StartTransfer may first wait InitialWaitTime one-second ticks. It then asks for
 * the required runlevel if the device is not already at it, and sends an upload-start message.
 * Once that start is acknowledged, each ReadyToSend or SendEndOfData state is followed by
 * OnReadyToTransfer. TransferNextBlock then sends one block of at most 1024 bytes, or the
 * end-of-data message with a 32-bit byte sum. Each stage has five attempts before the state
 * becomes Failed.
 */
using System;
using System.Diagnostics;
using System.Timers;
using Torverex.Base.Utils;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Timer = System.Timers.Timer;
using Torverex.Contracts.Internal.EventArgs;

namespace A
{
	internal sealed class ENet2FileTransferSympl : ENetFileTransfer, IDisposable
	{
		/// <summary>
		/// Guards only _state, so that timer callbacks, message callbacks and callers read and
		/// write one consistent value through GetState and SetState.
		/// </summary>
		private readonly object _stateLock = new object();

		private readonly Timer _timer = new Timer();

		/// <summary>
		/// Reused for every block, so a resend copies the same region of _data into it again.
		/// </summary>
		private readonly byte[] _blockBuffer = new byte[1024];

		private static int _counter;

		private RemoteENet2DeviceSympl _device;

		private bool _disposed;

		private ENetFileTransferState _state;

		/// <summary>
		/// Set to 1 for the upload-start message, then raised after the start acknowledgement and
		/// after each matching block acknowledgement; block acks must echo the current value.
		/// </summary>
		private uint _sequence;

		/// <summary>
		/// Stops a resent block, which keeps the same sequence, from being added to _checksum
		/// twice.
		/// </summary>
		private uint _lastChecksummedSequence;

		/// <summary>
		/// In InitialWait this counts the remaining one-second ticks; in other states it counts the
		/// remaining attempts, and it is reset to 5 whenever a stage makes progress.
		/// </summary>
		private int _retries = 5;

		private int _blockLength;

		/// <summary>
		/// Stopwatch timestamp of the last send, used to add each round trip to TotalTransferTime.
		/// </summary>
		private long _sendTimestamp;

		private uint _checksum;

		private string _lastErrorMessage;

		/// <summary>
		/// Subscribes to the device's messages at once, so Dispose or CancelOperation is needed to
		/// detach the handler.
		/// </summary>
		public ENet2FileTransferSympl(RemoteENet2DeviceSympl device, object parent, string destinationUri, string fileName, ENetRunlevel requiredRunlevel, bool secure, byte[] data, int incrementalVersion)
			: base(parent, destinationUri, fileName, requiredRunlevel, secure, data, incrementalVersion)
		{
			if (device == null)
			{
				throw new ArgumentNullException(KAE.H(39746));
			}
			_device = device;
			BytesTotal = _data.Length;
			_device.ENet2MessageReceived += OnMessageReceived;
			// With AutoReset the same timeout fires again every interval until the state moves on
			// or the timer is disabled; each firing uses one retry.
			_timer.AutoReset = true;
			_timer.Elapsed += OnTimerElapsed;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			// Set before CancelOperation runs, because CancelOperation calls Dispose only while
			// _disposed is false; this stops the two from recursing.
			_disposed = true;
			if (disposing)
			{
				CancelOperation();
				_timer.Dispose();
				_device.ENet2MessageReceived -= OnMessageReceived;
			}
		}

		public override ENetFileTransferState GetState()
		{
			lock (_stateLock)
			{
				return _state;
			}
		}

		public override void StartTransfer()
		{
			// Only an Idle transfer can start; after cancellation the state is Failed and the
			// object is disposed, so it cannot be restarted.
			if (GetState() != ENetFileTransferState.Idle)
			{
				throw new InvalidOperationException(KAE.H(67251));
			}
			// Example: InitialWaitTime 3 gives one-second ticks with _retries at 2, 1 and 0, and
			// the third tick continues as the else branch below does.
			if (InitialWaitTime > 0)
			{
				_retries = InitialWaitTime;
				SetState(ENetFileTransferState.InitialWait);
				// Disabling before changing Interval and re-enabling restarts the countdown from
				// now.
				_timer.Enabled = false;
				_timer.Interval = 1000.0;
				_timer.Enabled = true;
			}
			else
			{
				// If the runlevel differs, OnMessageReceived continues the upload once a
				// device-info message reports RequiredRunlevel.
				if (((ENet2DeviceConfigurationSympl)(object)_device.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != RequiredRunlevel)
				{
					SetState(ENetFileTransferState.SetRunlevelPending);
					_device.SetRunlevel(RequiredRunlevel);
				}
				else
				{
					SetState(ENetFileTransferState.UploadStartPending);
					_sequence = 1u;
					BytesTransferred = 0;
					_checksum = 0u;
					TotalTransferTime = new TimeSpan(0L);
					OnStatisticsChanged();
					_device.H((ENetECube)ENet2MessageCreator.H(_sequence, (OJA)3, (uint)BytesTotal, FileName), null);
				}
				_timer.Enabled = false;
				// The same 3-second timeout serves both the runlevel wait and the upload-start
				// wait.
				_timer.Interval = 3000.0;
				_timer.Enabled = true;
			}
		}

		public override void TransferNextBlock()
		{
			switch (GetState())
			{
			case ENetFileTransferState.ReadyToSend:
				// Example: BytesTotal 2500 and BytesTransferred 2048 give a final block of 452
				// bytes.
				_blockLength = Math.Min(_blockBuffer.Length, BytesTotal - BytesTransferred);
				Buffer.BlockCopy(_data, BytesTransferred, _blockBuffer, 0, _blockLength);
				if (_lastChecksummedSequence != _sequence)
				{
					for (int i = 0; i < _blockLength; i++)
					{
						_checksum += _blockBuffer[i];
					}
				}
				_lastChecksummedSequence = _sequence;
				SetState(ENetFileTransferState.AwaitReceiveAcknowledge);
				_sendTimestamp = Stopwatch.GetTimestamp();
				_device.H((ENetECube)ENet2MessageCreator.bxw(_sequence, (ushort)_blockLength, _blockBuffer), null);
				_timer.Enabled = false;
				// Blocks get 500 ms for an acknowledgement; the end-of-data message below gets
				// 1000 ms.
				_timer.Interval = 500.0;
				_timer.Enabled = true;
				break;
			case ENetFileTransferState.SendEndOfData:
				SetState(ENetFileTransferState.AwaitEndOfDataAcknowledge);
				_sendTimestamp = Stopwatch.GetTimestamp();
				_device.H((ENetECube)ENet2MessageCreator.H(_sequence, (uint)BytesTotal, _checksum), null);
				_timer.Enabled = false;
				_timer.Interval = 1000.0;
				_timer.Enabled = true;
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
			_timer.Enabled = false;
			// The state is captured before it is forced to Failed, so the message below goes out
			// only if cancellation came during the data phase.
			ENetFileTransferState state = GetState();
			if (_state != ENetFileTransferState.Idle && _state != ENetFileTransferState.Completed && _state != ENetFileTransferState.Failed)
			{
				SetState(ENetFileTransferState.Failed);
			}
			if (state == ENetFileTransferState.AwaitReceiveAcknowledge || state == ENetFileTransferState.ReadyToSend || state == ENetFileTransferState.SendEndOfData || state == ENetFileTransferState.AwaitEndOfDataAcknowledge)
			{
				// Uses the same builder as the end-of-data message, but with the bytes sent so far
				// and a zero checksum.
				_device.H((ENetECube)ENet2MessageCreator.H(_sequence, (uint)BytesTransferred, 0u), null);
			}
			if (!_disposed)
			{
				Dispose(disposing: true);
			}
		}

		/// <summary>
		/// Moves the message subscription to a replacement RemoteENet2DeviceSympl; other device
		/// types are ignored, and after disposal the new device is not subscribed.
		/// </summary>
		internal override void H(RemoteENetDevice device)
		{
			if (device is RemoteENet2DeviceSympl remoteENet2DeviceSympl)
			{
				_device.ENet2MessageReceived -= OnMessageReceived;
				_device = remoteENet2DeviceSympl;
				if (!_disposed)
				{
					_device.ENet2MessageReceived += OnMessageReceived;
				}
			}
		}

		private void SetState(ENetFileTransferState newState)
		{
			ENetFileTransferState oldState;
			lock (_stateLock)
			{
				oldState = _state;
				_state = newState;
			}
			// The event is raised outside the lock, and only when the state actually changes.
			if (oldState != newState)
			{
				OnStateChanged(new ValueChangedEventArgs<ENetFileTransferState>(oldState, newState));
			}
		}

		private void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			switch (GetState())
			{
			case ENetFileTransferState.InitialWait:
				_retries--;
				if (_retries <= 0)
				{
					_retries = 5;
					if (((ENet2DeviceConfigurationSympl)(object)_device.DeviceConfiguration).CurrentDeviceInfoMessage.GetRunlevel() != RequiredRunlevel)
					{
						SetState(ENetFileTransferState.SetRunlevelPending);
						_device.SetRunlevel(RequiredRunlevel);
					}
					else
					{
						SetState(ENetFileTransferState.UploadStartPending);
						_sequence = 1u;
						BytesTransferred = 0;
						_checksum = 0u;
						TotalTransferTime = new TimeSpan(0L);
						OnStatisticsChanged();
						_device.H((ENetECube)ENet2MessageCreator.H(_sequence, (OJA)3, (uint)BytesTotal, FileName), null);
					}
					_timer.Enabled = false;
					_timer.Interval = 3000.0;
					_timer.Enabled = true;
				}
				break;
			case ENetFileTransferState.SetRunlevelPending:
				_retries--;
				// Starting from 5, four timeouts resend and the fifth fails, about 15 s after the
				// first send at 3 s each.
				if (_retries == 0)
				{
					SetState(ENetFileTransferState.Failed);
					_sequence = 0u;
					_lastChecksummedSequence = 0u;
					_retries = 5;
					_timer.Enabled = false;
				}
				else
				{
					_device.SetRunlevel(RequiredRunlevel);
				}
				break;
			case ENetFileTransferState.UploadStartPending:
				_retries--;
				if (_retries == 0)
				{
					SetState(ENetFileTransferState.Failed);
					_sequence = 0u;
					_lastChecksummedSequence = 0u;
					_retries = 5;
					_timer.Enabled = false;
				}
				else
				{
					_device.H((ENetECube)ENet2MessageCreator.H(_sequence, (OJA)3, (uint)BytesTotal, FileName), null);
				}
				break;
			case ENetFileTransferState.AwaitReceiveAcknowledge:
				_retries--;
				if (_retries == 0)
				{
					_timer.Enabled = false;
					SetState(ENetFileTransferState.Failed);
				}
				else
				{
					// A missed acknowledgement resends the same block: the sequence and
					// BytesTransferred are unchanged.
					SetState((BytesTransferred >= BytesTotal) ? ENetFileTransferState.SendEndOfData : ENetFileTransferState.ReadyToSend);
					OnReadyToTransfer();
				}
				break;
			case ENetFileTransferState.AwaitEndOfDataAcknowledge:
				if (--_retries == 0)
				{
					_timer.Enabled = false;
					SetState(ENetFileTransferState.Failed);
				}
				else
				{
					SetState(ENetFileTransferState.SendEndOfData);
					OnReadyToTransfer();
				}
				break;
			}
		}

		private void OnMessageReceived(object sender, ENet2MessageReceivedEventArgs e)
		{
			switch (GetState())
			{
			case ENetFileTransferState.SetRunlevelPending:
			{
				ENetRunlevel? runlevel = (e.Message as ENetDeviceInfo)?.GetRunlevel();
				ENetRunlevel? requiredRunlevel = RequiredRunlevel;
				// Lifted equality written out: a message that is not ENetDeviceInfo yields null
				// and never matches a non-null RequiredRunlevel.
				if (runlevel.GetValueOrDefault() == requiredRunlevel.GetValueOrDefault() && runlevel.HasValue == requiredRunlevel.HasValue)
				{
					_retries = 5;
					SetState(ENetFileTransferState.UploadStartPending);
					_sequence = 1u;
					BytesTransferred = 0;
					_checksum = 0u;
					TotalTransferTime = new TimeSpan(0L);
					OnStatisticsChanged();
					_device.H((ENetECube)ENet2MessageCreator.H(_sequence, (OJA)3, (uint)BytesTotal, FileName), null);
					_timer.Enabled = false;
					_timer.Interval = 3000.0;
					_timer.Enabled = true;
				}
				break;
			}
			case ENetFileTransferState.UploadStartPending:
				// An AOA reply ends the start wait; the increment makes the first data block use
				// sequence 2.
				if (e.Message is AOA)
				{
					_timer.Enabled = false;
					_retries = 5;
					SetState(ENetFileTransferState.ReadyToSend);
					_sequence++;
					OnReadyToTransfer();
				}
				break;
			case ENetFileTransferState.AwaitReceiveAcknowledge:
			{
				if (!(e.Message is FOA fOA))
				{
					break;
				}
				switch (fOA.aus)
				{
				case SJA.E:
				{
					// An acknowledgement for another sequence is ignored, and the timer keeps
					// running toward a resend.
					if (fOA.E != _sequence)
					{
						break;
					}
					_timer.Enabled = false;
					_retries = 5;
					long timestamp2 = Stopwatch.GetTimestamp();
					// Milliseconds are ticks divided by Frequency/1000, then times 10000 for
					// TimeSpan ticks. Example: Frequency 10,000,000 and a difference of 2,500,000
					// give 250 ms, or 2,500,000 TimeSpan ticks; parts of a millisecond are
					// truncated.
					TotalTransferTime = TotalTransferTime.Add(new TimeSpan((timestamp2 - _sendTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
					BytesTransferred += _blockLength;
					_blockLength = 0;
					_sequence++;
					OnStatisticsChanged();
					SetState((BytesTransferred >= BytesTotal) ? ENetFileTransferState.SendEndOfData : ENetFileTransferState.ReadyToSend);
					OnReadyToTransfer();
					break;
				}
				case SJA.I:
					_timer.Enabled = false;
					_lastErrorMessage = KAE.H(67320);
					SetState(ENetFileTransferState.Failed);
					break;
				case SJA.F:
					_timer.Enabled = false;
					_lastErrorMessage = KAE.H(67504);
					SetState(ENetFileTransferState.Failed);
					break;
				// Adds the round-trip time but leaves BytesTransferred and _sequence as they are,
				// so the same block is sent again.
				case SJA.K:
				{
					_timer.Enabled = false;
					_retries = 5;
					long timestamp = Stopwatch.GetTimestamp();
					TotalTransferTime = TotalTransferTime.Add(new TimeSpan((timestamp - _sendTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
					OnStatisticsChanged();
					SetState((BytesTransferred >= BytesTotal) ? ENetFileTransferState.SendEndOfData : ENetFileTransferState.ReadyToSend);
					OnReadyToTransfer();
					break;
				}
				}
				break;
			}
			case ENetFileTransferState.AwaitEndOfDataAcknowledge:
			{
				if (!(e.Message is VJA vJA))
				{
					break;
				}
				_timer.Enabled = false;
				long timestamp3 = Stopwatch.GetTimestamp();
				TotalTransferTime = TotalTransferTime.Add(new TimeSpan((timestamp3 - _sendTimestamp) / (Stopwatch.Frequency / 1000) * 10000));
				// All bytes are counted as sent before the result is checked, whatever the
				// outcome.
				BytesTransferred = BytesTotal;
				_blockLength = 0;
				OnStatisticsChanged();
				// Fails when the status is not SJA.E or the checksums differ; _lastErrorMessage is
				// set only for a checksum mismatch.
				if (vJA.aus != SJA.E || _checksum != vJA.E)
				{
					if (_checksum != vJA.E)
					{
						_lastErrorMessage = string.Format(KAE.H(67553), _checksum, vJA.E);
					}
					SetState(ENetFileTransferState.Failed);
				}
				else
				{
					SetState(ENetFileTransferState.Completed);
				}
				break;
			}
			}
		}
	}
}
