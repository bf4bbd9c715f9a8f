using A;
namespace Torverex.Modbus
{
	using System;
	using System.Collections.Generic;
	using System.Threading;

	/// <summary>
	/// Serves one serial bus, or the connection of one Modbus TCP device. A single thread polls its
	/// member devices one at a time, so only one query is outstanding on the bus.
	/// </summary>
	internal sealed class SerialBusGroup : IDisposable
	{
		private readonly object syncRoot = new object();

		/// <summary>
		/// Used as a reference to the serial bus device which is active, and also waiting for 
		/// a response from a query sent into the serial bus.
		/// </summary>
		private ModbusDeviceBase activeDevice;

		/// <summary>
		/// The serial bus devices which are members of this group, by their ids.
		/// </summary>
		private readonly Dictionary<Guid, ModbusDeviceBase> devices;

		/// <summary>
		/// The identifier of the serial bus served by this group.
		/// </summary>
		public readonly Guid BusId;

		/// <summary>
		/// The thread that monitors all the serial bus modbus devices in this group.
		/// </summary>
		private Thread thread;

		/// <summary>
		/// Flag requesting the thread to stop.
		/// </summary>
		private volatile bool stopRequested;

		/// <summary>
		/// The state by which the Dispose function was invoked.
		/// </summary>
		private bool isDisposed;

		private readonly ManualResetEvent wakeEvent = new ManualResetEvent(false);

		public SerialBusGroup(Guid busId)
		{
			devices = new Dictionary<Guid, ModbusDeviceBase>();

			BusId = busId;
			activeDevice = null;

			// This stays true until StartThread clears it just before the thread starts.
			stopRequested = true;
			isDisposed = false;

			StartThread();
		}

		public void Dispose()
		{
			// Passing !isDisposed makes a second call do nothing.
			Dispose(!isDisposed);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				isDisposed = true;
				StopThread();

				lock (syncRoot)
				{
					devices.Clear();
				}

				wakeEvent.Dispose();
			}
		}

		public void AddDevice(ModbusDeviceBase device)
		{
			if (device == null)
			{
				return;
			}

			lock (syncRoot)
			{
				if (!devices.ContainsKey(device.Id))
				{
					devices.Add(device.Id, device);
				}

				// Value updates on any member wake the polling thread early.
				device.WorkAvailable += OnDeviceValueUpdated;
				if (device is SerialBusModbusDevice serialDevice) serialDevice.SerialBusGroup = this;
			}
		}

		public void RemoveDevice(ModbusDeviceBase device)
		{
			if (device == null)
			{
				return;
			}

			lock (syncRoot)
			{
				device.WorkAvailable -= OnDeviceValueUpdated;
				devices.Remove(device.Id);
				if (device is SerialBusModbusDevice serialDevice) serialDevice.SerialBusGroup = null;
			}
		}

		public ModbusDeviceBase GetDevice(Guid devId)
		{
			lock (syncRoot)
			{
				return devices.TryGetValue(devId, out ModbusDeviceBase dredD) ? dredD : null;
			}
		}

		public Boolean ContainsDevice(Guid devId)
		{
			lock (syncRoot)
			{
				return devices.ContainsKey(devId);
			}
		}

		public Int32 GetDeviceCount()
		{
			lock (syncRoot)
			{
				return devices.Count;
			}
		}

		/// <summary>
		/// This is like a trigger, which will be invoked whenever there is an attribute value update on any of the members in a bus group.
		/// This is actioned simply to interrupt the sleep state which the thread is put into  between attribute polling cycles.
		/// </summary>
		private void OnDeviceValueUpdated(Object sender, EventArgs e)
		{
			// This wakes the thread from a polling-interval wait or from the 1000 ms idle wait.
			wakeEvent.Set();
		}

		private void StartThread()
		{
			try
			{
				if (thread != null)
				{
					StopThread();
				}

				stopRequested = false;
				thread = new Thread(Run) { Name = XUD.K(147) };
				thread.Start();
			}
			catch (Exception)
			{
			}
		}

		private void Run()
		{
			// Before the polling loop starts, every member is asked once to refresh all of its
			// values.
			if (!stopRequested && !isDisposed)
			{
				lock (syncRoot)
				{
					foreach (KeyValuePair<Guid, ModbusDeviceBase> kvp in devices)
					{
						kvp.Value.ReUpdateAllValues(true, false);
					}
				}
			}

			while (!stopRequested && !isDisposed)
			{
				try
				{
					if (activeDevice == null)
					{
						activeDevice = SelectNextDevice();
					}

					if (activeDevice != null)
					{
						// The selected device stays active until its work loop reports no more. It
						// is then cleared, so the next pass selects a new device.
						if (activeDevice.SelectNextRequest())
						{
							Boolean more;
							do
							{
								more = activeDevice.UpdateRequestState(out Int32 sleepTime);

								if (more && sleepTime > 0 && !isDisposed)
								{
									// Reset comes before WaitOne, so only a value update that
									// arrives during this wait cuts it short.
									wakeEvent.Reset();
									wakeEvent.WaitOne(sleepTime);
								}
							}
							while (more && !stopRequested);

							activeDevice = null;
						}
						else
						{
							activeDevice = null;

							if (!stopRequested && !isDisposed)
							{
								wakeEvent.Reset();
								// When the device is not ready, the thread rechecks about once a second.
								wakeEvent.WaitOne(1000);
							}
						}
					}
					else
					{
						if (!isDisposed)
						{
							wakeEvent.Reset();
							// When no device is ready, the thread rechecks about once a second.
							wakeEvent.WaitOne(1000);
						}
					}
				}
				catch (Exception)
				{
					activeDevice = null;

					if (!stopRequested && !isDisposed)
					{
						wakeEvent.Reset();
						wakeEvent.WaitOne(1000);
					}
				}
			}

			// Once the loop ends, each member is given a final call on the polling thread.
			lock (syncRoot)
			{
				foreach (KeyValuePair<Guid, ModbusDeviceBase> kvp in devices)
				{
					kvp.Value.ClearCommands();
				}
			}
		}

		private void StopThread()
		{
			try
			{
				if (thread != null)
				{
					stopRequested = true;
					// The thread is woken from any wait and joined, so it has finished its final
					// calls before the caller continues.
					wakeEvent.Set();
					thread.Join();
				}
			}
			catch (Exception)
			{
				thread?.Abort();
			}
			finally
			{
				wakeEvent.Reset();
				thread = null;
			}
		}

		/// <summary>
		/// Picks the device with the smallest time value, first among those with a queued write
		/// (TryGetNextCommandTime). Only if none qualifies does it try again with due reads (TryGetNextValueTime). Inactive devices and devices that
		/// cannot process values are skipped.
		/// </summary>
		private ModbusDeviceBase SelectNextDevice()
		{
			Int64 best = Int64.MaxValue;
			ModbusDeviceBase result = null;

			lock (syncRoot)
			{
				foreach (ModbusDeviceBase device in devices.Values)
				{
					if (!device.IsActive || !device.CanDoValueProcessing())
					{
						continue;
					}

					if (device.TryGetNextCommandTime(out Int64 timeToDo))
					{
						if (timeToDo < best)
						{
							best = timeToDo;
							result = device;
						}
					}
				}
			}

			if (result != null)
			{
				return result;
			}

			lock (syncRoot)
			{
				foreach (ModbusDeviceBase device in devices.Values)
				{
					if (!device.IsActive || !device.CanDoValueProcessing())
					{
						continue;
					}

					if (device.TryGetNextValueTime(out Int64 timeToDo))
					{
						if (timeToDo < best)
						{
							best = timeToDo;
							result = device;
						}
					}
				}
			}

			return result;
		}
	}
}
