using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torverex.Modbus.Configs;

#nullable enable
namespace Torverex.Modbus
{
	/// <summary>
	/// Represents a group of ValueConfigs.
	/// </summary>
	internal sealed class ModbusValueConfigGroup : IValueConfigGroup, IDisposable
	{
		/// <summary>
		/// Null or empty identifiers are skipped; duplicates collapse because the identifiers are
		/// kept in a set.
		/// </summary>
		public ModbusValueConfigGroup(string identifier, string[] valueIdentifiers)
		{
			this.groupIdentifier = identifier;
			foreach (string valueIdentifier in valueIdentifiers)
			{
				if (!string.IsNullOrEmpty(valueIdentifier))
				{
					this.valueIdentifierSet.Add(valueIdentifier);
				}
			}
		}

		/// <summary>
		/// Only detaches from the group collection; the identifier set is kept.
		/// </summary>
		public void Dispose()
		{
			this.ValueConfigGroups = null;
		}

		/// <summary>
		/// Reference to the group collection to check if the value identifier has a config stored.
		/// </summary>
		public ModbusValueConfigGroups? ValueConfigGroups
		{
			get => this.valueConfigGroups;
			set
			{
				// Reassigning the same collection returns early, so the identifiers are not
				// checked against it again.
				if (this.valueConfigGroups == value)
					return;

				this.valueConfigGroups = value;
				// On attach, identifiers without a stored config are dropped; setting null leaves
				// the set as it is.
				if (this.valueConfigGroups is not null)
					RemoveUnknownValueIdentifiers();
			}
		}

		public string Identifier => this.groupIdentifier;

		public bool AddValueIdentifier(string identifier)
		{
			// Without an attached collection any identifier is accepted; with one, only
			// identifiers that have a stored config.
			if (this.valueConfigGroups is not null)
			{
				if (!this.valueConfigGroups.ContainsValueConfig(identifier))
					return false;
			}

			lock (this.syncRoot)
				return this.valueIdentifierSet.Add(identifier);
		}

		public bool RemoveValueIdentifier(string identifier)
		{
			lock (this.syncRoot)
				return this.valueIdentifierSet.Remove(identifier);
		}

		public string[] GetAllValueIdentifiers()
		{
			lock (this.syncRoot)
				return this.valueIdentifierSet.ToArray();
		}

		public bool IsValueIdentifierInGroup(string identifier)
		{
			lock (this.syncRoot)
				return this.valueIdentifierSet.Contains(identifier);
		}

		private void RemoveUnknownValueIdentifiers()
		{
			lock (this.syncRoot)
			{
				// Removals are gathered first because a HashSet cannot be changed while it is
				// being enumerated.
				List<string> notFound = new List<string>();
				foreach (string str in this.valueIdentifierSet)
				{
					if (!this.valueConfigGroups!.ContainsValueConfig(str))
					{
						notFound.Add(str);
					}
				}

				foreach (string s in notFound)
				{
					this.valueIdentifierSet.Remove(s);
				}
			}
		}

		private readonly object syncRoot = new object();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly string groupIdentifier;
		
		private ModbusValueConfigGroups? valueConfigGroups;
		private readonly HashSet<string> valueIdentifierSet = new HashSet<string>();
	}
}
#nullable disable
