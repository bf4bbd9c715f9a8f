using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.SymplTrace.Model
{
    /// <summary>
    /// Defines a block for the SymplTrace Tag trigger.
    /// </summary>
    public static class SymplTraceTagTriggerBlock
    {
        /// <summary>
        /// The block type.
        /// </summary>
        public static readonly IBlockType Type;

        #region Ports

        /// <summary>
        /// An event out port for when the tag appears.        
        /// </summary>
        public static readonly EventOutPortDescriptor PortTagAppeared = new EventOutPortDescriptor(
            "TagAppeared",
            "Tag Appeared",
            null);

        /// <summary>
        /// An event out port for when the tag disappears.        
        /// </summary>
        public static readonly EventOutPortDescriptor PortTagDisappeared = new EventOutPortDescriptor(
            "TagDisappeared",
            "Tag Disappeared",
            null);
        #endregion Ports

        #region Properties
        /// <summary>
        /// Groups all three properties under one category in the designer.
        /// </summary>
        private const string PropertyCategory = "Discovery Settings";

        /// <summary>
        /// A property for configuring an tag address.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor TagAddressProperty = new StringBlockPropertyDescriptor(
            "TagAddress",
            "Tag Address",
            string.Empty,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Enter the address of the tag as aa:bb:cc:dd:ee:ff",
            PropertyCategory);

        /// <summary>
        /// A property for configuring an discoverer.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor DiscovererProperty = new StringBlockPropertyDescriptor(
            "Discoverer",
            "Discoverer",
            null,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Select a SymplTrace Controller in order to limit the discovery to that device.",
            PropertyCategory);

        /// <summary>
        /// A property for configuring the interval between discoveries (in seconds).
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor DiscoveryTimeoutProperty = new Int64BlockPropertyDescriptor(
            "DiscoveryTimeout",
            "Discovery Timeout",
            60L,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "The Disappear event will be triggered if the tag was no longer discovered after this period of time in seconds.",
            PropertyCategory);

        #endregion Properties

        /// <summary>
        /// Plain BlockType rather than device-based, so the trigger is not tied to a single device
        /// target.
        /// </summary>
        static SymplTraceTagTriggerBlock()
        {
            IPortDescriptor[] ports = new IPortDescriptor[]
                                {
                                    DeactivatableBlock.Enable,
                                    DeactivatableBlock.IsEnabled,
                                    PortTagAppeared,
                                    PortTagDisappeared
                                };

            // Only the discovery timeout carries a range attribute; the address and discoverer
            // strings have no validation here.
            BlockPropertyDescriptor[] properties = new BlockPropertyDescriptor[]{
                // Properties for discovery settings
                TagAddressProperty,
                DiscovererProperty,
                DiscoveryTimeoutProperty
                    .AddAttributes(new BlockPropertyValueRangeAttribute(1L, 864000L)) // One second to 10 days
            };

            // The empty address default and null discoverer default mean a new block starts with
            // no tag or discoverer set.
            Type = new BlockType(
                "SymplTraceTagTriggerBlock",
                "SymplTrace Tag Trigger",
                false, false,
                ports, properties, interchangableInputs: null);

        }
    }
}
