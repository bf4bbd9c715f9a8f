using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Engine.Channels.Specification
{
	/// <summary>
	/// Holds the channel group specs of all function classes (one per layout group, filled by the
	/// LayoutManager) and raises GroupCreated, GroupDeleted and GroupChannelsChanged; events are
	/// raised outside the lock.
	/// </summary>
	public sealed class ChannelGroupSpecsManager
	{
		private readonly object m_lock = new object();
		private readonly List<ChannelGroupSpec> m_groups = new List<ChannelGroupSpec>();
		/// <summary>
		/// Cached snapshot of m_groups; reset on every add or remove.
		/// </summary>
		private ChannelGroupSpec[] m_groupsArray;

		public event EventHandler<ChannelGroupEventArgs> GroupCreated;
		public event EventHandler<ChannelGroupEventArgs> GroupDeleted;
		public event EventHandler<ChannelGroupEventArgs> GroupChannelsChanged;

		internal object SyncRoot
		{
			get { return m_lock; }
		}

		/// <summary>
		/// Snapshot of the current group specs.
		/// </summary>
		public IEnumerable<ChannelGroupSpec> Groups
		{
			get
			{
				lock (m_lock)
				{
					if (m_groupsArray == null)
					{
						m_groupsArray = m_groups.ToArray();
					}
					return m_groupsArray;
				}
			}
		}

		public ChannelGroup2DSpec CreateGroup2D(Guid id, string name, IDeviceFunctionClass functionClass, bool isWildcard)
		{
			var group = new ChannelGroup2DSpec(this, id, name, functionClass, isWildcard);
			AddGroup(group);
			return group;
		}

		public ChannelGroup3DSpec CreateGroup3D(Guid id, string name, IDeviceFunctionClass functionClass, bool isWildcard)
		{
			var group = new ChannelGroup3DSpec(this, id, name, functionClass, isWildcard);
			AddGroup(group);
			return group;
		}

		/// <summary>
		/// Returns the first group with the id, or null.
		/// </summary>
		public ChannelGroupSpec FindGroup(Guid id)
		{
			lock (m_lock)
			{
				foreach (ChannelGroupSpec group in m_groups)
				{
					if (group.Id == id)
					{
						return group;
					}
				}
			}
			return null;
		}

		public bool DeleteGroup(ChannelGroupSpec group)
		{
			bool removed;
			lock (m_lock)
			{
				removed = m_groups.Remove(group);
				m_groupsArray = null;
			}

			if (removed)
			{
				Raise(GroupDeleted, group);
			}
			return removed;
		}

		/// <summary>
		/// Deletes every group spec, raising GroupDeleted for each.
		/// </summary>
		public void Clear()
		{
			ChannelGroupSpec[] removed;
			lock (m_lock)
			{
				removed = m_groups.ToArray();
				m_groups.Clear();
				m_groupsArray = null;
			}

			foreach (ChannelGroupSpec group in removed)
			{
				Raise(GroupDeleted, group);
			}
		}

		/// <summary>
		/// Every Lock must be paired with one Unlock on the same thread.
		/// </summary>
		internal void Lock()
		{
			Monitor.Enter(m_lock);
		}

		internal void Unlock()
		{
			Monitor.Exit(m_lock);
		}

		internal void OnGroupChannelsChanged(ChannelGroupSpec group)
		{
			Raise(GroupChannelsChanged, group);
		}

		private void AddGroup(ChannelGroupSpec group)
		{
			lock (m_lock)
			{
				m_groups.Add(group);
				m_groupsArray = null;
			}

			Raise(GroupCreated, group);
		}

		private void Raise(EventHandler<ChannelGroupEventArgs> handler, ChannelGroupSpec group)
		{
			if (handler != null)
			{
				handler(this, new ChannelGroupEventArgs(group));
			}
		}
	}
}
