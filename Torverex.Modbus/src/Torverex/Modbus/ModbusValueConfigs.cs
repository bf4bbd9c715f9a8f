using System.Collections.Generic;
using System.Diagnostics;
using Torverex.Modbus.Configs;

#nullable enable
namespace Torverex.Modbus
{
	/// <summary>
	/// Stores ValueConfigs with value identifiers as keys and can be accessed with value identifiers.
	/// </summary>
	internal sealed class ModbusValueConfigs : IValueConfigs
	{
		internal ModbusValueConfigs()
		{
			this.valueConfigDictionary = new Dictionary<string, ModbusValueConfig>();
			this.valueConfigList = new List<IValueConfig>();
			this.valueConfigListReadOnly = this.valueConfigList.AsReadOnly();
			// The group collection receives this instance so that groups can check value
			// identifiers against the stored configs.
			this.groups = new ModbusValueConfigGroups(this);
		}

		/// <summary>
		/// This view wraps the live list, so readers see later additions and removals.
		/// </summary>
		public IReadOnlyList<IValueConfig> Configs => this.valueConfigListReadOnly;

		public IValueConfigGroups Groups => this.groups;

		public bool ContainsValueConfig(string identifier)
		{
			lock (this.syncRoot)
			{
				return this.valueConfigDictionary.ContainsKey(identifier);
			}
		}

		public IValueConfig? GetValueConfig(string identifier)
		{
			lock (this.syncRoot)
			{
				if (this.valueConfigDictionary.TryGetValue(identifier, out ModbusValueConfig valueConfig))
				{
					return valueConfig;
				}
			}
			return null;
		}

		public bool AddValueConfig(IValueConfig valueConfig)
		{
			lock (this.syncRoot)
			{
				if (this.valueConfigDictionary.ContainsKey(valueConfig.Identifier))
				{
					return false;
				}

				// The dictionary stores the concrete type; an IValueConfig of another type is
				// stored as null here while still being added to the list.
				this.valueConfigDictionary.Add(valueConfig.Identifier, (valueConfig as ModbusValueConfig)!);
				this.valueConfigList.Add(valueConfig);
			}
			return true;
		}

		public bool RemoveValueConfig(string identifier)
		{
			lock (this.syncRoot)
			{
				// The dictionary and the list are updated under one lock, so both always hold the
				// same identifiers.
				if (this.valueConfigDictionary.Remove(identifier))
				{
					for (int index = 0; index < this.valueConfigList.Count; index++)
					{
						IValueConfig config = this.valueConfigList[index];
						if (config != null && config.Identifier == identifier)
						{
							this.valueConfigList.RemoveAt(index);
							return true;
						}
					}
				}
			}
			return false;
		}

		private readonly object syncRoot = new object();
		private readonly Dictionary<string, ModbusValueConfig> valueConfigDictionary;
		private readonly List<IValueConfig> valueConfigList;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IReadOnlyList<IValueConfig> valueConfigListReadOnly;
		private readonly ModbusValueConfigGroups groups;
	}
}
#nullable disable
