using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Engine.Channels.Specification
{
	/// <summary>
	/// Specification of one channel group: the device functions of one function class that a layout
	/// group targets. The engine side (LiveModelChannelsManager) turns it into a ChannelGroup of
	/// channel indexes and positions with the same id.
	/// </summary>
	public abstract class ChannelGroupSpec
	{
		private readonly ChannelGroupSpecsManager m_owner;
		private readonly Guid m_id;
		private readonly IDeviceFunctionClass m_functionClass;
		private readonly bool m_isWildcard;
		private string m_name;

		protected ChannelGroupSpec(ChannelGroupSpecsManager owner, Guid id, string name, IDeviceFunctionClass functionClass, bool isWildcard)
		{
			if (owner == null) throw new ArgumentNullException("owner");

			m_owner = owner;
			m_id = id;
			m_name = name;
			m_functionClass = functionClass;
			m_isWildcard = isWildcard;
		}

		public Guid Id
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public IDeviceFunctionClass FunctionClass
		{
			get { return m_functionClass; }
		}

		public bool IsWildcard
		{
			get { return m_isWildcard; }
		}

		public ChannelGroupSpecsManager Owner
		{
			get { return m_owner; }
		}

		/// <summary>
		/// Snapshot of the group's device functions, in group order.
		/// </summary>
		public abstract IDeviceFunction[] Items { get; }

		/// <summary>
		/// Removes the given functions (and their positions) from the group.
		/// </summary>
		public abstract void Remove(IEnumerable<IDeviceFunction> deviceFunctions);

		/// <summary>
		/// Removes every function from the group.
		/// </summary>
		public abstract void Clear();
	}

	/// <summary>
	/// A channel group spec whose functions carry a position of the given type; functions and
	/// positions share indexes.
	/// </summary>
	public abstract class ChannelGroupSpec<TPositionType> : ChannelGroupSpec
	{
		private readonly List<IDeviceFunction> m_items = new List<IDeviceFunction>();
		private readonly List<TPositionType> m_positions = new List<TPositionType>();

		protected ChannelGroupSpec(ChannelGroupSpecsManager owner, Guid id, string name, IDeviceFunctionClass functionClass, bool isWildcard)
			: base(owner, id, name, functionClass, isWildcard)
		{
		}

		public override IDeviceFunction[] Items
		{
			get
			{
				lock (Owner.SyncRoot)
				{
					return m_items.ToArray();
				}
			}
		}

		public TPositionType[] Positions
		{
			get
			{
				lock (Owner.SyncRoot)
				{
					return m_positions.ToArray();
				}
			}
		}

		/// <summary>
		/// Returns functions and positions taken under one lock, so they line up by index.
		/// </summary>
		public void GetData(out IDeviceFunction[] items, out TPositionType[] positions)
		{
			lock (Owner.SyncRoot)
			{
				items = m_items.ToArray();
				positions = m_positions.ToArray();
			}
		}

		/// <summary>
		/// Replaces functions and positions; both lists must have the same length.
		/// </summary>
		public void Set(IList<IDeviceFunction> functions, IList<TPositionType> positions)
		{
			if (functions == null) throw new ArgumentNullException("functions");
			if (positions == null) throw new ArgumentNullException("positions");
			if (functions.Count != positions.Count)
			{
				throw new ArgumentException("Functions and positions must have the same count.");
			}

			lock (Owner.SyncRoot)
			{
				m_items.Clear();
				m_items.AddRange(functions);
				m_positions.Clear();
				m_positions.AddRange(positions);
			}

			Owner.OnGroupChannelsChanged(this);
		}

		/// <summary>
		/// Replaces the positions only; the list must match the current function count.
		/// </summary>
		public void UpdatePositions(IList<TPositionType> positions)
		{
			if (positions == null) throw new ArgumentNullException("positions");

			lock (Owner.SyncRoot)
			{
				if (positions.Count != m_items.Count)
				{
					throw new ArgumentException("Positions must match the functions of the group.");
				}

				m_positions.Clear();
				m_positions.AddRange(positions);
			}

			Owner.OnGroupChannelsChanged(this);
		}

		public override void Remove(IEnumerable<IDeviceFunction> deviceFunctions)
		{
			if (deviceFunctions == null) throw new ArgumentNullException("deviceFunctions");

			var toRemove = new HashSet<IDeviceFunction>(deviceFunctions);
			bool removed = false;
			lock (Owner.SyncRoot)
			{
				for (int i = m_items.Count - 1; i >= 0; i--)
				{
					if (toRemove.Contains(m_items[i]))
					{
						m_items.RemoveAt(i);
						m_positions.RemoveAt(i);
						removed = true;
					}
				}
			}

			if (removed)
			{
				Owner.OnGroupChannelsChanged(this);
			}
		}

		public override void Clear()
		{
			bool removed;
			lock (Owner.SyncRoot)
			{
				removed = m_items.Count > 0;
				m_items.Clear();
				m_positions.Clear();
			}

			if (removed)
			{
				Owner.OnGroupChannelsChanged(this);
			}
		}
	}

	/// <summary>
	/// Channel group spec of a 2D layout.
	/// </summary>
	public sealed class ChannelGroup2DSpec : ChannelGroupSpec<Torverex.Scripting.Compatibility.Vector2D>
	{
		internal ChannelGroup2DSpec(ChannelGroupSpecsManager owner, Guid id, string name, IDeviceFunctionClass functionClass, bool isWildcard)
			: base(owner, id, name, functionClass, isWildcard)
		{
		}
	}

	/// <summary>
	/// Channel group spec of a 3D layout.
	/// </summary>
	public sealed class ChannelGroup3DSpec : ChannelGroupSpec<Torverex.Scripting.Compatibility.Vector3D>
	{
		internal ChannelGroup3DSpec(ChannelGroupSpecsManager owner, Guid id, string name, IDeviceFunctionClass functionClass, bool isWildcard)
			: base(owner, id, name, functionClass, isWildcard)
		{
		}
	}
}
