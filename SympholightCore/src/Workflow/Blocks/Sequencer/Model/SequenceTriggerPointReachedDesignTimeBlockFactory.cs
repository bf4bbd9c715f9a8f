/*
 * Creates design-time trigger point blocks and lists them in the Sequence category. It is given
 * SequenceTriggerPoint.Class where the cue control factory is given Sequence.Class.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.ContentModel.Model;
    using SympholightCore.Workflow.Model;
    using System;

    /// <summary>
    /// Represents the <see cref="IDesignTimeBlockFactory"/> for sequence trigger point reached blocks
    /// </summary>
    internal class SequenceTriggerPointReachedDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// The description contains a literal CR LF pair, so it spans two lines wherever line
        /// breaks are honored. The value 8 sits in the slot where the cue control factory uses 6.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Sequence",
                                                                                          "Trigger Point",
                                                                                          80,
                                                                                          8,
                                                                                          string.Empty,
                                                                                          "Use this block to react on Trigger Points that have been assigned to a specific sequence, \r\nwhenever the Sequence play time is passing a trigger point an event will be fired.");

        public SequenceTriggerPointReachedDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel)
            : base(SequenceTriggerPointReachedBlock.Type,
                   SequenceTriggerPoint.Class,
                   designTimeContent,
                   workflowModel,
                   _hierarchyElement)
        {
        }

        /// <summary>
        /// Each call builds a new block using the factory's ManufacturedType and passes every
        /// argument through unchanged.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SequenceTriggerPointReachedDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
