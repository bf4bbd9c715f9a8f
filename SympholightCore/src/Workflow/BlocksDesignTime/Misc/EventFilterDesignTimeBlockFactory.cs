/*
 * Registers the Permit Event block with the designer. A single shared factory pairs
 * EventFilterBlock.Type with a hierarchy entry holding its display text, and creates
 * EventFilterDesignTimeBlock objects on request.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.BlocksDesignTime.Misc
{
    internal sealed class EventFilterDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// This is declared before Instance so it is initialized first. Static field initializers
        /// run in textual order, and the private constructor passes this value to the base.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Data",
            "Permit Event",
            30,
            14,
            string.Empty,
            "The Permit Event Block lets you decide whether you want to pass an incoming event or block it.",
            true,
            true,
            false);

        /// <summary>
        /// The private constructor makes this field the only way to get a factory.
        /// </summary>
        public static EventFilterDesignTimeBlockFactory Instance = new EventFilterDesignTimeBlockFactory();
        #region Construction / Destruction

        private EventFilterDesignTimeBlockFactory()
            : base(EventFilterBlock.Type, _hierarchyElement)
        {
        }

        #endregion Construction / Destruction

        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes mode, System.Guid scheduleInstance)
        {
            // Always builds with EventFilterBlock.Type, through the overload that takes no target
            // id.
            return new EventFilterDesignTimeBlock(owner, EventFilterBlock.Type, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
