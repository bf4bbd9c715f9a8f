using System;
using System.Collections.Generic;
using Torverex.Modbus.Annotations;
using Torverex.Modbus.Configs;

#nullable enable
namespace Torverex.Modbus
{
	/// <summary>
	/// Groups together related ValueConfigs by specifying their value identifiers.
	/// </summary>
	internal sealed class ModbusValueConfigGroups : IValueConfigGroups, IDisposable
	{
		/// <summary>
		/// For accessing all ValueConfigs.
		/// </summary>
		public ModbusValueConfigGroups([NotNull] ModbusValueConfigs valueConfigs)
		{
			// Every group lookup goes through this store, so a null store is rejected here.
			this.valueConfigs = valueConfigs ?? throw new ArgumentNullException("valueConfigs");
		}

		public void Dispose()
		{
		}

		public string? DefaultGroupIdentifier
		{
			get;
			set;
		}

		public bool AddGroup(IValueConfigGroup valueConfigGroup)
		{
			// Only the concrete group type is accepted; other implementations return false instead
			// of throwing.
			if (valueConfigGroup is not ModbusValueConfigGroup valueConfigGroupInternal)
				return false;

			lock (this.syncRoot)
			{
				// Group identifiers are unique; adding a second group with a taken identifier
				// returns false and leaves the first in place.
				if (this.groups.ContainsKey(valueConfigGroupInternal.Identifier))
					return false;

				this.groups.Add(valueConfigGroupInternal.Identifier, valueConfigGroupInternal);
				return true;
			}
		}

		public List<IValueConfigGroup> GetValueConfigGroups()
		{
			// Returns a copy, so callers can iterate it while groups are being added or removed.
			lock (this.syncRoot)
				return new List<IValueConfigGroup>(this.groups.Values);
		}

		public IValueConfigGroup? GetGroup(string identifier)
		{
			lock (this.syncRoot)
			{
				if (this.groups.TryGetValue(identifier, out ModbusValueConfigGroup group))
					return group;
			}
			return null;
		}

		public IValueConfigGroup? GetDefaultGroup()
		{
			// Returns null while no default identifier has been set.
			return this.DefaultGroupIdentifier == null ? null : this.GetGroup(this.DefaultGroupIdentifier);
		}

		public bool RemoveGroup(string identifier)
		{
			lock (this.syncRoot)
				return this.groups.Remove(identifier);
		}

		public bool ContainsValueConfig(string valueIdentifier)
		{
			return this.valueConfigs.ContainsValueConfig(valueIdentifier);
		}

		private readonly object syncRoot = new object();
		private readonly ModbusValueConfigs valueConfigs;
		private readonly Dictionary<string, ModbusValueConfigGroup> groups = new Dictionary<string, ModbusValueConfigGroup>();
	}
}
#nullable disable
