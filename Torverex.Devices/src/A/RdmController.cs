/*
 * Abstract base for a controller that owns port devices keyed by port id, a Guid and its
 * RdmManager. Changes to the port table are serialized on syncRoot. Subclasses supply Send, which
 * PortDevice calls, and Dispose.
 */
using System;
using System.Collections.Generic;

namespace A
{
	internal abstract class RdmController : IDisposable
	{
		// Creating private reference attributes
		private readonly Dictionary<int, PortDevice> portDevices;

		private uint transactionNumber;
		private readonly Guid guid;
		private readonly RdmManager rdmManager;
		private readonly object syncRoot = new object();

		// Creating constructors
		protected RdmController(Guid guid, RdmManager rdmManager)
		{
			this.rdmManager = rdmManager;
			this.guid = guid;
			portDevices = new Dictionary<int, PortDevice>();
			// The counter starts at 2147483647, so the first NextTransactionNumber read returns
			// that value and the next returns 2147483648. It is not locked and wraps from
			// uint.MaxValue to 0.
			transactionNumber = int.MaxValue;
		}

		public Guid Guid => guid;

		// Implementing properties

		public uint NextTransactionNumber
		{
			get
			{
				transactionNumber++;

				return transactionNumber - 1;
			}
		}

		public RdmManager RdmManager => rdmManager;

		// Implementing public methods
		public void AddPortDevice(PortDevice portDevice)
		{
			lock (syncRoot)
			{
				// Null devices and second devices with an already used port id are ignored, so the
				// first one added stays.
				if (portDevice != null && !portDevices.ContainsKey(portDevice.PortId))
					portDevices.Add(portDevice.PortId, portDevice);
			}
		}
		public void RemovePortDevice(PortDevice portDevice)
		{
			lock (syncRoot)
			{
				if (portDevices == null || !portDevices.ContainsKey(portDevice.PortId)) return;
				// The passed instance is disposed, and the entry is removed by its port id; a null
				// argument throws NullReferenceException.
				portDevice.Dispose();
				portDevices.Remove(portDevice.PortId);
			}
		}
		public bool TryGetPortDevice(int portId, out PortDevice portDevice)
		{
			lock (syncRoot)
			{
				return portDevices.TryGetValue(portId, out portDevice);
			}
		}
		public void ClearPortDevices()
		{
			lock (syncRoot)
			{
				foreach (var device in portDevices.Values)
					device.Dispose();
				portDevices.Clear();
			}
		}
		public void ClearPendingRequests()
		{
			lock (syncRoot)
			{
				foreach (var device in portDevices.Values)
				{
					// Only existing queues are touched, so ports without one do not get an empty
					// queue created.
					if (device.HasRequestQueue)
						device.RequestQueue.H();
				}
			}
		}

		public abstract void Dispose();
		public abstract void Send(OXA request);
	}
}
