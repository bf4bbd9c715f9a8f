/*
 * Immutable description of a block type: identifier, display name, two behaviour flags and
 * read-only lists of port, property and interchangeable-input descriptors. Both constructors end
 * in the second one, which copies each supplied list so later edits to the caller's list do not
 * reach the type, and substitutes an empty list for null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
	public class BlockType : IBlockType {
		/// <summary>
		/// Shorthand that passes false for allowsMultipleInstancesPerTarget.
		/// </summary>
		public BlockType(string identifier, string displayName, bool fetchAndPropagatePortValuesOnConnect, IList<IPortDescriptor> ports = null, IList<BlockPropertyDescriptor> properties = null, IList<InterchangeableInputDescriptor> interchangableInputs = null)
			: this(identifier, displayName, fetchAndPropagatePortValuesOnConnect, false, ports, properties, interchangableInputs) { }

		public BlockType(string identifier, string displayName, bool fetchAndPropagatePortValuesOnConnect, bool allowsMultipleInstancesPerTarget, IList<IPortDescriptor> ports = null, IList<BlockPropertyDescriptor> properties = null, IList<InterchangeableInputDescriptor> interchangableInputs = null)
		{
			this.Identifier = identifier;
			this.DisplayName = displayName;
			this.FetchAndPropagatePortValuesOnConnect = fetchAndPropagatePortValuesOnConnect;
			this.AllowsMultipleInstancesPerTarget = allowsMultipleInstancesPerTarget;
			// None of the three collections is ever null: omitting ports yields a Ports.Count of
			// 0.
			this.Ports = ports != null ? new List<IPortDescriptor>(ports).AsReadOnly() : new List<IPortDescriptor>().AsReadOnly();
			this.Properties = properties != null ? new List<BlockPropertyDescriptor>(properties).AsReadOnly() : new List<BlockPropertyDescriptor>().AsReadOnly();
			this.InterchangeableInputs = interchangableInputs != null ? new List<InterchangeableInputDescriptor>(interchangableInputs).AsReadOnly() : new List<InterchangeableInputDescriptor>().AsReadOnly();
		}
		
		public string Identifier { get; }
		public string DisplayName { get; }
		public bool AllowsMultipleInstancesPerTarget { get; }
		public bool FetchAndPropagatePortValuesOnConnect { get; }

		/// <summary>
		/// AsReadOnly stops consumers adding or removing descriptors, though the descriptor objects
		/// themselves are shared with the caller.
		/// </summary>
		public ReadOnlyCollection<SympholightCore.Workflow.Model.Descriptors.IPortDescriptor> Ports { get; }
		public ReadOnlyCollection<BlockPropertyDescriptor> Properties { get; }
		public ReadOnlyCollection<InterchangeableInputDescriptor> InterchangeableInputs { get; }
	}
}
