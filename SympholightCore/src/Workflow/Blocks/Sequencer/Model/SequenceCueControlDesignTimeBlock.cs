/*
 * Provides the design-time side of the cue control block: a target-based block class and the
 * factory that creates it. The factory binds SequenceCueControlBlock.Type to content of class
 * Sequence. It also supplies a static hierarchy element holding the category, name and
 * description. CreateDesignTimeBlock gives each new block the type the base class exposes as
 * ManufacturedType, along with the caller's target id, position, tab, ids and schedule.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.ContentModel.Model;
    using SympholightCore.Workflow.Model;
    using System;

    internal class SequenceCueControlDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// Passes a fixed 80 as the last base argument, the same value every design-time block in
        /// these files uses.
        /// </summary>
        public SequenceCueControlDesignTimeBlock(IDesignTimeWorkflowModel owner, IBlockType type, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {

        }
    }
}

namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.ContentModel.Model;
    using SympholightCore.Workflow.Model;
    using System;

    /// <summary>
    /// Represents the <see cref="IDesignTimeBlockFactory"/> for sequence cue control blocks
    /// </summary>
    internal class SequenceCueControlDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Shared by all factory instances. The trigger point and generic control factories put 8
        /// and 10 in the slot where this one has 6.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Sequence",
                                                                                          "Control Cue",
                                                                                          80,
                                                                                          6,
                                                                                          string.Empty,
                                                                                          "Use this block to control the sequences based on cues, e.g. skip to the next or previous cue or react to completed cues of a Sequence.");

        public SequenceCueControlDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel)
            : base(SequenceCueControlBlock.Type,
                   Sequence.Class,
                   designTimeContent,
                   workflowModel,
                   _hierarchyElement)
        {
        }

        /// <summary>
        /// The target id is passed through unchanged to the target-based base class.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SequenceCueControlDesignTimeBlock(owner, ManufacturedType, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
