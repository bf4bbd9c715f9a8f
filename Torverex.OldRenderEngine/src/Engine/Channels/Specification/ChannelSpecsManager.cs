/*
 * Keeps the set of device functions of one function class under a lock, with an array snapshot
 * rebuilt lazily after each change. Adds, removals and clears raise ChannelsChanged after the lock
 * is left; removals and clears also update the group specs of the same class in the group manager.
 * Lock and Unlock hold this lock and the group manager's together for callers needing a stable
 * view of both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Engine.Channels.Specification
{
	public sealed class ChannelSpecsManager
	{
		private readonly object m_lock = new object();
		private readonly HashSet<IDeviceFunction> m_channels = new HashSet<IDeviceFunction>();
		/// <summary>
		/// Snapshot in the set's enumeration order, set to null by every change and rebuilt by
		/// GetChannels; indices from GetChannelIndex refer to it.
		/// </summary>
		private IDeviceFunction[] m_channelsArray;
		private readonly IDeviceFunctionClass m_functionClass;
		private readonly ChannelGroupSpecsManager m_groupSpecsManager;
		private EventHandler<ListChangedEventArgs<IDeviceFunction>> m_channelsChanged;

		public ChannelSpecsManager(IDeviceFunctionClass functionClass, ChannelGroupSpecsManager groupSpecsManager)
		{
			if (functionClass == null) throw new ArgumentNullException();
			if (groupSpecsManager == null) throw new ArgumentNullException();

			m_functionClass = functionClass;
			m_groupSpecsManager = groupSpecsManager;
		}

		public IDeviceFunctionClass FunctionClass
		{
			get { return m_functionClass; }
		}

		public ChannelGroupSpecsManager GroupsManager
		{
			get { return m_groupSpecsManager; }
		}

		public event EventHandler<ListChangedEventArgs<IDeviceFunction>> ChannelsChanged
		{
			add { m_channelsChanged += value; }

			remove { m_channelsChanged -= value; }
		}

		public void AddChannel(IDeviceFunction deviceFunction)
		{
			if (deviceFunction == null) throw new ArgumentNullException();
			// Only functions whose descriptor type belongs to this manager's class are accepted.
			if (deviceFunction.Descriptor.Type.FunctionClass != FunctionClass)
			{
				throw new ArgumentException("Device function class must be " + deviceFunction.Descriptor.Type.FunctionClass.Name);
			}

			bool addSucceeded;
			lock (m_lock)
			{
				addSucceeded = m_channels.Add(deviceFunction);
				m_channelsArray = null;
			}

			// A duplicate makes HashSet.Add return false, so no event is raised; handlers run
			// without m_lock held.
			if (addSucceeded)
			{
				if (m_channelsChanged != null)
				{
					m_channelsChanged(this, new ListChangedEventArgs<IDeviceFunction>(null, new[] {deviceFunction}, ListAction.Add));
				}
			}
		}

		public void AddChannels(IEnumerable<IDeviceFunction> deviceFunctions)
		{
			if (deviceFunctions == null) throw new ArgumentNullException();

			var newChannels = new List<IDeviceFunction>();

			lock (m_lock)
			{
				// No function-class check is made here; items already present are skipped and one
				// event lists only the new ones, none if nothing was new.
				foreach (IDeviceFunction deviceFunction in deviceFunctions)
				{
					if (m_channels.Add(deviceFunction))
					{
						newChannels.Add(deviceFunction);
					}
				}

				m_channelsArray = null;
			}

			if (newChannels.Count > 0)
			{
				if (m_channelsChanged != null)
				{
					m_channelsChanged(this, new ListChangedEventArgs<IDeviceFunction>(null, newChannels, ListAction.Add));
				}
			}
		}
		
		public bool RemoveChannels(IEnumerable<IDeviceFunction> deviceFunctions)
		{
			bool anyRemoved = false;
			var removedChannels = new List<IDeviceFunction>();

			lock (m_lock)
			{
				foreach (IDeviceFunction deviceFunction in deviceFunctions)
				{
					if (m_channels.Remove(deviceFunction))
					{
						removedChannels.Add(deviceFunction);
						anyRemoved = true;
					}
				}

				if (anyRemoved)
				{
					m_channelsArray = null;
				}
			}

			// Group specs of this class are told about the removed functions outside the lock,
			// even when that list is empty.
			if (GroupsManager != null)
			{
				foreach (ChannelGroupSpec groupSpec in GroupsManager.Groups)
				{
					if (groupSpec.FunctionClass == FunctionClass)
					{
						groupSpec.Remove(removedChannels);
					}
				}
			}

			if (anyRemoved)
			{
				if (m_channelsChanged != null)
				{
					m_channelsChanged(this, new ListChangedEventArgs<IDeviceFunction>(removedChannels, null, ListAction.Remove));
				}
			}

			return anyRemoved;
		}

		public void Clear()
		{
			List<IDeviceFunction> removedChannels;
			lock (m_lock)
			{
				// The set is copied first so the event can list what was removed; groups are
				// cleared between the two locked sections.
				removedChannels = new List<IDeviceFunction>(m_channels);
			}

			if (removedChannels.Count > 0 && GroupsManager != null)
			{
				foreach (ChannelGroupSpec groupSpec in GroupsManager.Groups)
				{
					if (groupSpec.FunctionClass == FunctionClass)
					{
						groupSpec.Clear();
					}
				}
			}

			lock (m_lock)
			{
				if (removedChannels.Count > 0)
				{
					m_channels.Clear();
					m_channelsArray = null;
				}
			}

			if (removedChannels.Count > 0)
			{
				if (m_channelsChanged != null)
				{
					m_channelsChanged(this,
									  new ListChangedEventArgs<IDeviceFunction>(removedChannels, null,
																				ListAction.Clear));
				}
			}
		}

		public IDeviceFunction[] GetChannels()
		{
			IDeviceFunction[] result;

			lock (m_lock)
			{
				result = m_channelsArray;

				if (result == null)
				{
					// Callers share the cached array until the next change, so writes into it
					// would be seen by other callers.
					m_channelsArray = result = m_channels.ToArray();
				}
			}

			return result;
		}

		public int GetChannelIndex(IDeviceFunction deviceFunction)
		{
			// Linear search of the current snapshot: for a snapshot [a, b, c], c gives 2 and an
			// absent function gives -1.
			IDeviceFunction[] functions = GetChannels();
			for (int index = 0; index < functions.Length; ++index)
			{
				if (deviceFunction == functions[index])
				{
					return index;
				}
			}

			return -1;
		}

		internal void Lock()
		{
			// Takes this lock before the group manager's and Unlock leaves them in reverse order;
			// Monitor requires the same thread to call Unlock, once per Lock.
			Monitor.Enter(m_lock);

			if (GroupsManager != null)
			{
				GroupsManager.Lock();
			}
		}

		internal void Unlock()
		{
			if (GroupsManager != null)
			{
				GroupsManager.Unlock();
			}

			Monitor.Exit(m_lock);
		}
	}
}
