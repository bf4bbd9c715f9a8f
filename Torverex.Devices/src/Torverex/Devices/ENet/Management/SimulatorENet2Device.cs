/*
 * Simulates a network device on one ENet port. The constructor opens the port, subscribes to its
 * ENet2 and ENet1 broadcast events and starts a background engine thread, and Dispose undoes these
 * steps in reverse. The engine thread wakes every 10 ms, or sooner when one of the two shared wait
 * handles is set. On each wake it runs the virtual ExecuteTask(ref bool) tick, which sends any due
 * WhoIsThere reply and drops the connection once its expiration time has passed. Received messages
 * go to virtual hooks that derived devices override, and derived code records the peer in the
 * ConnectedTo fields, which ResetConnection clears.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using static Torverex.Devices.ENet.Management.SimulatorENet2MessageCreator;

namespace Torverex.Devices.ENet.Management
{
	/// <summary>
	/// Derived classes supply message handling through the two On...Received hooks and extend the
	/// periodic tick by overriding ExecuteTask(ref bool) and calling the base.
	/// </summary>
	public abstract class SimulatorENet2Device : IDisposable
	{  
		public static readonly IPAddress EmptyIpAddress = new IPAddress(0);

		private Thread _engineThread;	
		/// <summary>
		/// Volatile because the engine thread reads it in its loop while StopEngineThread sets it
		/// from another thread.
		/// </summary>
		private volatile bool _exitTask;
		
		private readonly SimulatorENet2DeviceSyncEvents _syncEvents = 
			new SimulatorENet2DeviceSyncEvents();		
		public Dictionary<string, FileUploadItem> FileUploads = 
			new Dictionary<string, FileUploadItem>();

		public FileUploadItem CurrentFileUploadItem;
		/// <summary>
		/// One pending WhoIsThere reply. The engine tick sends it once its send time is reached and
		/// then clears it, so a newer value assigned before that replaces the older one.
		/// </summary>
		protected AddressedENet2Message _nextWhoIsThereResponseMsg;
		public PhysicalAddress ConnectedToMac;
		public IPAddress ConnectedToIpAddress;
		public int ConnectedToPort;
		
		/// <summary>
		/// Zero means no expiry is armed. Otherwise it holds a HighResolutionCounter time in
		/// microseconds after which the connection is reset.
		/// </summary>
		public long ConnectionExpirationTimeInMicros;
		public uint ConnectionTimeoutInMs = 60000; // 60 sec  
		
		private readonly VersionNo _softwareVersion;
		private readonly VersionNo _hardwareVersion;
		private readonly ENetDeviceType _deviceType;
	
		private readonly ENetPort _port;
		
		private string _name;
		

		// ---------------------------------------------------------------------
		protected SimulatorENet2Device(string deviceName,
			string networkDescription, PhysicalAddress physicalAddress, IPAddress ipAddress, IPAddress ipSubNetMask, 
			ENetDeviceType deviceType, VersionNo softwareVersion, VersionNo hardwareVersion
			) {

			Name = deviceName;

			_deviceType = deviceType;
			_softwareVersion = softwareVersion;
			_hardwareVersion = hardwareVersion;
			
			ConnectedToMac = PhysicalAddress.None; 
			ConnectedToIpAddress = new IPAddress(0);

			_port = new ENetPort(networkDescription, physicalAddress, ipAddress, ipSubNetMask);
			_port.ENet2MessageReceived += OnPortENet2MsgReceived;
			_port.ENet1BroadcastMessageReceived += OnPortENet1BroadcastMsgReceived;

			// The port is enabled and both handlers are attached before the engine thread starts.
			_port.Enable();

			StartEngineThread();
		}


		// ---------------------------------------------------------------------
		public void Dispose() {
			// The thread is stopped and joined before the port is disabled, so no tick is running
			// while the port goes down. The exception is when Dispose runs on the engine thread
			// itself, where no join happens.
			StopEngineThread();
			
			_port.Disable();
			_port.ENet1BroadcastMessageReceived -= OnPortENet1BroadcastMsgReceived;
			_port.ENet2MessageReceived -= OnPortENet2MsgReceived;
		}		

		public VersionNo SoftwareVersion => _softwareVersion;

		public VersionNo HardwareVersion => _hardwareVersion;

		public ENetDeviceType DeviceType => _deviceType;

		public ENetPort Port => _port;

		public string Name {
			get => _name;
			set => _name = value;
		}


		// ---------------------------------------------------------------------
		public bool IsConnected() {
			return !ConnectedToIpAddress.Equals(EmptyIpAddress);
		}

		// ---------------------------------------------------------------------
		public virtual void RefreshConnectionExpirationTime() {
			// Sets the deadline to the current counter plus ConnectionTimeoutInMs, which is 60000
			// ms unless changed. It is called when traffic from the peer arrives, to keep the
			// connection alive.
			ConnectionExpirationTimeInMicros = 
				TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds,
					ConnectionTimeoutInMs);
		}

		// ---------------------------------------------------------------------
		public void CheckConnectionExpirationTime() {
			long curTime = HighResolutionCounter.Microseconds;

			// A zero deadline means no connection timer is armed, so nothing expires.
			if (ConnectionExpirationTimeInMicros == 0) return;
			if (ConnectionExpirationTimeInMicros >= curTime) return;

			// Clearing the deadline first makes the reset happen once. The timer stays disarmed
			// until RefreshConnectionExpirationTime is called again.
			ConnectionExpirationTimeInMicros = 0;
			ResetConnection();
		}
		
		// ---------------------------------------------------------------------
		public virtual void ExecuteTask(ref bool cancellationToken) {
			// check if answer to WhoIsThere is required
			ProcessPendingWhoIsThereResponse();
			CheckConnectionExpirationTime();
		}

		// ---------------------------------------------------------------------
		public void StartEngineThread() {
			try {
				// Stopping first leaves at most one engine thread per device, and the flag is
				// cleared only after the old loop has ended.
				StopEngineThread();
				_exitTask = false;
				// The method group binds to the parameterless ExecuteTask overload, the loop
				// below, because Thread needs a ThreadStart.
				_engineThread = new Thread(ExecuteTask) {Name = "SmplDevThr"};
				_engineThread.Start();
			}
			catch (Exception) {
			}
		}

		// ---------------------------------------------------------------------
		public void StopEngineThread() {
			try {
				// Signalling the exit event wakes the loop from its WaitAny without waiting for
				// the 10 ms timeout.
				_syncEvents.ExitTaskEvent.Set();

				if (_engineThread != null) {
					_exitTask = true;
					// Waits for the loop to end, so a later start cannot clear the flag before it is seen.
					if (_engineThread != Thread.CurrentThread) {
						_engineThread.Join();
					}
				}
			}
			catch (Exception) {
			}
			finally {
				_engineThread = null;
				// ExitTaskEvent is a manual-reset event and stays signalled, so it is reset here.
				// Otherwise the next engine loop would see it and exit at once.
				_syncEvents.ResetAll();
			}
		}
		
		// ---------------------------------------------------------------------
		protected virtual void ResetConnection() {
			byte[] MacAdr = {0, 0, 0, 0, 0, 0};

			ConnectedToMac = new PhysicalAddress(MacAdr);

			ConnectedToIpAddress = new IPAddress(0);
			ConnectedToPort = 0;
			// Clearing the peer address makes IsConnected false, and any upload in progress and
			// the upload table are dropped with the connection.
			CurrentFileUploadItem = null;

			FileUploads.Clear();
		}

		// ---------------------------------------------------------------------
		protected void SendMessage(IENet2Message message, IPEndPoint receiver, 
			uint sessionNo=0, ushort partNo = 0, ushort partCount = 1) {
			
			Port.SendMessage(message, receiver, sessionNo, partNo, partCount);
		}
		

		// ---------------------------------------------------------------------
		protected virtual void OnENet2MsgReceived(IENet2Message msg, IPAddress sender) {}
		
		// ---------------------------------------------------------------------
		protected virtual void OnENet1BroadcastMsgReceived(object sender, 
			ENet1MessageReceivedEventArgs<IENet1Message> e) {}
		
		// ---------------------------------------------------------------------
		protected static int CalcWhoIsThereResponseTimeMs(PhysicalAddress physicalAddress, int responseDelayTime) {
			byte[] MacBytes = physicalAddress.GetAddressBytes();

			// Addresses shorter than six bytes, such as PhysicalAddress.None, get no delay.
			if (MacBytes.Length < 6) {
				return 0;
			}
			// Spreads WhoIsThere replies over time. The XOR of the six MAC bytes (0 to 255) scales
			// responseDelayTime, giving a delay from 0 up to responseDelayTime. Example:
			// 00-11-22-33-44-55 XORs to 0x11 = 17, so with 1000 ms the result is 17 * 1000 / 255 =
			// 66 ms after integer division.
			return ((MacBytes[0] ^ MacBytes[1] ^ MacBytes[2] ^
			         MacBytes[3] ^ MacBytes[4] ^ MacBytes[5]) * responseDelayTime) / 255;
		}
		
		// ---------------------------------------------------------------------
		void ExecuteTask() {
			// Index 0 is the incoming-frame event and index 1 the exit event, as set up by
			// SimulatorENet2DeviceSyncEvents.
			WaitHandle[] handles = _syncEvents.EventArray;

			while (_exitTask == false) {

				// Exceptions from a tick are swallowed, so the loop continues with the next wait.
				try {
					// Returns the index of a signalled handle, or WaitTimeout after 10 ms. Both a
					// timeout and the incoming-frame event fall through to a tick.
					int nHandle = WaitHandle.WaitAny(handles, 10);

					if ((nHandle >= 0) && (nHandle < handles.Length) && (nHandle != WaitHandle.WaitTimeout)) {

						if (handles[nHandle] == _syncEvents.ExitTaskEvent) {
							break;
						}
					}

					// Rechecks the flag set by StopEngineThread after the wait, so a stop
					// requested during the wait skips the tick.
					if (_exitTask) break;

					bool cancellationToken = false;
					ExecuteTask(ref cancellationToken);
					
					// An override sets the flag to true to end the loop after this tick.
					_exitTask = cancellationToken;
				}
				catch (Exception) {}
			}
		}

		// ---------------------------------------------------------------------
		private void OnPortENet1BroadcastMsgReceived(object sender, ENet1MessageReceivedEventArgs<IENet1Message> e) {
			OnENet1BroadcastMsgReceived(sender, e);
		}

		// ---------------------------------------------------------------------
		private void OnPortENet2MsgReceived(object sender, ENet2MessageReceivedEventArgs e) {			
			// Forwards the port's event to the virtual hook, passing only the message and the
			// sender address.
			OnENet2MsgReceived(e.Message, e.Sender);
		}
		
		// ---------------------------------------------------------------------
		private void ProcessPendingWhoIsThereResponse() {

			if(_nextWhoIsThereResponseMsg == null) {
				// there is nothing to send now
				return;
			}

			if(!_nextWhoIsThereResponseMsg.TimeToSend()) {
				// it is not yet time to send
				return;
			}
			
			if (_nextWhoIsThereResponseMsg.Message != null && _nextWhoIsThereResponseMsg.Destination != null) {
				SendMessage(
					_nextWhoIsThereResponseMsg.Message, 
					_nextWhoIsThereResponseMsg.Destination
				);	
			}

			// The pending reply is cleared even when it lacks a message or destination, so such a
			// reply is dropped and not retried.
			_nextWhoIsThereResponseMsg = null;
		}
	}


	// -----------------------------------------------------------------------------
	public class SimulatorENet2DeviceSyncEvents : IDisposable {
		
		/// <summary>
		/// Holds the same two handles exposed by the properties, in the form WaitAny needs.
		/// </summary>
		private readonly WaitHandle[] _eventArray;

		private bool _disposed;
		private readonly EventWaitHandle _incomingCommandFrameEvent;
		private readonly EventWaitHandle _exitTaskEvent;

		public SimulatorENet2DeviceSyncEvents() {
			_eventArray = new EventWaitHandle[2];

			// Auto-reset: a wait that returns for it clears it, so each Set triggers one extra
			// tick.
			_incomingCommandFrameEvent = new AutoResetEvent(false);
			// Manual-reset: stays signalled for every wait until ResetAll runs.
			_exitTaskEvent = new ManualResetEvent(false);

			EventArray[0] = IncomingCommandFrameEvent;
			EventArray[1] = ExitTaskEvent;
		}

		// ---------------------------------------------------------------------
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// ---------------------------------------------------------------------
		private void Dispose(bool disposing) {
			// Repeated calls do nothing, and the handles are closed only on the disposing path.
			if (_disposed) {
				return;
			}

			_disposed = true;

			if (!disposing) return;
			
			foreach (WaitHandle e in EventArray) {
				e.Close();
				e.Dispose();
			}
		}

		public WaitHandle[] EventArray => _eventArray;
		public EventWaitHandle IncomingCommandFrameEvent => _incomingCommandFrameEvent;
		public EventWaitHandle ExitTaskEvent => _exitTaskEvent;

		public void ResetAll() {
			// An error from one handle, such as one already disposed, is ignored so the remaining
			// handles are still reset.
			foreach (EventWaitHandle e in EventArray) {
				try {
					e.Reset();
				} catch {}
			}
		}
	}
}
