/*
 * Holds the single factory that lists the system status block in the design-time catalog under
 * "Device" and builds a SystemStatusDesignTimeBlock for each placement; the private constructor
 * leaves the static Instance as the only way to reach it.
 */
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Defines a design-time factory for the system status block.
    /// </summary>
    internal sealed class SystemStatusDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Used to create the only instance that can ever be created.
        /// </summary>
        private SystemStatusDesignTimeBlockFactory() : base(SystemStatusBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks => false;

        /// <summary>
        /// targetId is not passed on, since the created block takes its type from
        /// SystemStatusBlock.Type.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, System.Guid tabView, System.Guid blockId, WorkflowScheduleModes scheduleMode, System.Guid scheduleInstance)
        {
            return new SystemStatusDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        /// <summary>
        /// Must stay declared above Instance, because static initializers run in textual order and
        /// the constructor would otherwise receive null.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Device", SystemStatusBlock.Type.DisplayName, 110, 9, string.Empty, "Use this block to retrieve various information about the running instance and the show.", true, true, false);

        public static SystemStatusDesignTimeBlockFactory Instance = new SystemStatusDesignTimeBlockFactory();
    }
}
