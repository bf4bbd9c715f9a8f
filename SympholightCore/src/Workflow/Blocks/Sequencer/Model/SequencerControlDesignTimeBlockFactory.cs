/*
 * Creates design-time generic sequencer control blocks through one shared factory instance.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Model;
    using System;

    /// <summary>
    /// Represents the <see cref="IDesignTimeBlockFactory"/> for <see cref="SequencerControlBlock"/> instances
    /// </summary>
    internal sealed class SequencerControlDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Must stay declared before Instance, because static field initializers run in textual
        /// order and the constructor passes this element to the base class. Reading
        /// SequencerControlBlock.Type.DisplayName here runs that class's static constructor first.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Sequence",
                                                                                          SequencerControlBlock.Type.DisplayName,
                                                                                          80,
                                                                                          10,
                                                                                          string.Empty,
                                                                                          "Use this block to control multiple Sequences at once and get notifications of them at one place.");

        public static SequencerControlDesignTimeBlockFactory Instance = new SequencerControlDesignTimeBlockFactory();

        /// <summary>
        /// Private, so Instance is the only object of this type.
        /// </summary>
        private SequencerControlDesignTimeBlockFactory()
            : base(SequencerControlBlock.Type, _hierarchyElement)
        {
        }

        /// <summary>
        /// Returns false, matching a block that carries no target id.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The targetId argument is ignored because the created block takes no target.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SequencerControlDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
