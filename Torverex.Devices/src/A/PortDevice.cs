/*
 * Represents one controller port and its RDM identity, built from a fixed manufacturer part and
 * the device id. Requests go out through the owning RdmController's Send, and responses come back
 * through HandleResponse. Both calls feed an expiry monitor. A monitor state of IGA.I, or an
 * exception while handling a response, runs Fault. Fault drops the request queue and then raises
 * Faulted.
 */
using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Structs;
using log4net;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
	internal sealed class PortDevice : IDisposable
	{
		// Creating private reference attributes
		private readonly XGA expiryMonitor;
		private readonly ILog log = LogManager.GetLogger("RDM PortDevice", "Initialization");
		private AGA requestQueue;

		private bool disposed;

		private byte transactionCounter;
		private readonly RdmUniqueId uniqueId;
		private readonly MKA context;
		private RdmController rdmControllerDevice;
		private readonly byte portId;

		// Creating constructors
		public PortDevice(MKA context, RdmController rdmControllerDevice, byte portId, uint deviceId)
		{
			// A null controller raises ArgumentException, not ArgumentNullException.
			if (rdmControllerDevice == null) throw new ArgumentException("A null reference was received.", "rdmControllerDevice");

			uniqueId = new RdmUniqueId(0x453A, deviceId);
			this.context = context;
			RdmControllerDevice = rdmControllerDevice;
			this.portId = portId;
			expiryMonitor = new XGA(this, 45000);
			expiryMonitor.E += OnExpiryMonitorStateChanged;
		}

		public event EventHandler Faulted;

		// Implementing properties
		public RdmUniqueId UniqueId => uniqueId;

		public MKA Context => context;

		public RdmController RdmControllerDevice
		{
			get { return rdmControllerDevice; }
			private set { rdmControllerDevice = value; }
		}

		public byte PortId => portId;

		/// <summary>
		/// Each read advances the counter, yielding 0, 1, …, 254, then 255 when the counter wraps
		/// to 0 (0 - 1 cast to byte), then 0 again: a full 256-value cycle.
		/// </summary>
		public byte TransactionNumber => (byte) (NextTransactionCounter() - 1);

		public bool HasRequestQueue => requestQueue != null;

		/// <summary>
		/// The queue is created lazily on first access, so callers that must not create one check
		/// HasRequestQueue first.
		/// </summary>
		public AGA RequestQueue => requestQueue ?? (requestQueue = new AGA());

		// Implementing public methods
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Reset()
		{
			expiryMonitor.E = false;
			if (HasRequestQueue)
			{
				RequestQueue.H();
				RequestQueue.Dispose();
			}
			// Clearing the field makes the next RequestQueue access build a fresh queue.
			requestQueue = null;
		}

		public void UpdateContext()
		{
			Context.H();
		}

		public void Send(OXA request)
		{
			// Sends are silently ignored once disposed, so the released controller is never used.
			if (request == null || disposed)
				return;

			RdmControllerDevice.Send(request);
			expiryMonitor.E();
		}

		public void HandleResponse(OXA request, VXA response)
		{
			if (disposed)
				return;
			try
			{
				// A null response throws inside the try, which logs the error and faults the port.
				if (response.ResponseKind != ZXA.none)
					expiryMonitor.I();
				Context.H(request, response);
			}
			catch (Exception exception)
			{
				// The port is logged one-based, so PortId 0 shows as 1.
				log.Error(string.Format("[{0} ({1})] Could not handle the controller command response.",
					RdmControllerDevice?.Guid, PortId + 1), exception);

				Fault();
			}
		}

		// Implementing private methods
		private void Dispose(bool disposing)
		{
			if (disposed) return;
			disposed = true;
			// Only managed teardown follows, so a finalizer-driven call just marks the object
			// disposed.
			if (!disposing) return;
			expiryMonitor.Dispose();
			expiryMonitor.E -= OnExpiryMonitorStateChanged;
			if (HasRequestQueue)
				RequestQueue.Dispose();
			RdmControllerDevice = null;
		}

		private byte NextTransactionCounter()
		{
			if (transactionCounter < byte.MaxValue)
			{
				transactionCounter++;
				return transactionCounter;
			}
			transactionCounter = 0;
			return transactionCounter;
		}

		private void OnExpiryMonitorStateChanged(object sender, IGA state)
		{
			// Emits an Expire:
			if (state != IGA.I) return;
			log.Warn(string.Format("[{0} ({1})] IO layer expired from normal behavior.", RdmControllerDevice?.Guid, PortId + 1));
			Fault();
		}

		private void Fault()
		{
			Reset();
			Faulted?.Invoke(this, EventArgs.Empty);
		}
	}
}
