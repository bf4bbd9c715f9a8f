/*
 * Defines a block type whose property list always starts with the shared IsEventBased descriptor,
 * followed by any properties the caller supplies. Ports are passed through unchanged, because the
 * run port is added later by the event triggered design time blocks, and only once IsEventBased
 * becomes true.
 */
namespace SympholightCore.Workflow.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using Descriptors;

    /// <summary>
    /// A block type for an event based block.
    /// </summary>
    internal sealed class EventTriggeredBlockType : BlockType
    {
        /// <summary>
        /// Union drops duplicates by default equality, so a caller that also lists IsEventBased, or
        /// repeats a descriptor, gets each one only once. Null properties become an empty array,
        /// which yields a list holding just IsEventBased.
        /// </summary>
        public EventTriggeredBlockType(
            string identifier,
            string displayName,
            bool fetchAndPropagatePortValuesOnConnect,
            IList<IPortDescriptor> ports = null,
            IList<BlockPropertyDescriptor> properties = null,
            IList<InterchangeableInputDescriptor> interchangableInputs = null)
            : base(
                  identifier,
                  displayName,
                  fetchAndPropagatePortValuesOnConnect,
                  ports,
                  new List<BlockPropertyDescriptor>(new BoolBlockPropertyDescriptor[]
                  {
                      EventTriggeredBlock.IsEventBased
                  }.Union(properties ?? new BlockPropertyDescriptor[0])),
                  interchangableInputs)
        {
        }

        /// <summary>
        /// Merges the properties the same way as the constructor above, and also forwards
        /// allowsMultipleInstancesPerTarget to the base type.
        /// </summary>
        public EventTriggeredBlockType(
            string identifier,
            string displayName,
            bool fetchAndPropagatePortValuesOnConnect,
            bool allowsMultipleInstancesPerTarget,
            IList<IPortDescriptor> ports = null,
            IList<BlockPropertyDescriptor> properties = null,
            IList<InterchangeableInputDescriptor> interchangableInputs = null)
            : base(
                  identifier,
                  displayName,
                  fetchAndPropagatePortValuesOnConnect,
                  allowsMultipleInstancesPerTarget,
                  ports,
                  new List<BlockPropertyDescriptor>(new BoolBlockPropertyDescriptor[]
                  {
                      EventTriggeredBlock.IsEventBased
                  }.Union(properties ?? new BlockPropertyDescriptor[0])),
                  interchangableInputs)
        {
        }
    }
}
