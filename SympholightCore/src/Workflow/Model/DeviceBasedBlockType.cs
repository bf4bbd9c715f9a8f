namespace SympholightCore.Workflow.Model
{
    using System.Collections.Generic;
    using DataTypes;
    using Descriptors;
    using Workflow.Blocks.Misc.Model;

    /// <summary>
    /// Represents a runtime part block type that is based around a target.
    /// </summary>
    internal class DeviceBasedBlockType : BlockType
    {
        /// <summary>
        /// Static and shared by every instance, so the lookup works by identifier alone. Entries
        /// are only ever added, and creating a second type with the same identifier leaves one
        /// entry.
        /// </summary>
        private static readonly HashSet<string> _deviceBasedBlockTypes = new HashSet<string>();

        /// <summary>
        /// The availability port is always put first, ahead of any ports the caller passes.
        /// </summary>
        public DeviceBasedBlockType(
            string identifier,
            string displayName,
            bool fetchAndPropagatePortValuesOnConnect,
            IList<IPortDescriptor> ports = null,
            IList<BlockPropertyDescriptor> properties = null,
            IList<InterchangeableInputDescriptor> interchangableInputs = null)
            : base(identifier, displayName, fetchAndPropagatePortValuesOnConnect, CreatePortList(ports), properties, interchangableInputs)
        {
            // Registration happens after the base constructor, so the identifier becomes visible
            // to IsBlockTypeDeviceBased only once the base type is built.
            _deviceBasedBlockTypes.Add(this.Identifier);
        }

        public DeviceBasedBlockType(
            string identifier,
            string displayName,
            bool fetchAndPropagatePortValuesOnConnect,
            bool allowsMultipleInstancesPerTarget,
            IList<IPortDescriptor> ports = null,
            IList<BlockPropertyDescriptor> properties = null,
            IList<InterchangeableInputDescriptor> interchangableInputs = null)
            : base(identifier, displayName, fetchAndPropagatePortValuesOnConnect, allowsMultipleInstancesPerTarget, CreatePortList(ports), properties, interchangableInputs)
        {
            _deviceBasedBlockTypes.Add(this.Identifier);
        }

        /// <summary>
        /// Gets a value indicating whether block type is a device-based block type.
        /// </summary>
        /// <param name="blockType">The block type to check.</param>
        /// <returns>True if block type is a device-based block type, false otherwise.</returns>
        public static bool IsBlockTypeDeviceBased(string blockType)
        {
            // Returns false for any identifier that no DeviceBasedBlockType constructor has
            // registered.
            return _deviceBasedBlockTypes.Contains(blockType);
        }

        /// <summary>
        /// A null ports list yields a list holding only the availability port, never an empty list.
        /// </summary>
        private static IList<IPortDescriptor> CreatePortList(IList<IPortDescriptor> ports)
        {
            var list = new List<IPortDescriptor>
            {
                DeviceBasedBlock.IsDeviceAvailable
            };

            if (ports != null)
            {
                list.AddRange(ports);
            }

            return list;
        }
    }
}
