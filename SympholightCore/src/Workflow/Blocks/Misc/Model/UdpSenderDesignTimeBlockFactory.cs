/*
 * Singleton factory that lists the UDP sender under Interface in the block hierarchy and creates
 * its design-time blocks. The private constructor binds it to the sender block type and hierarchy
 * entry, and Instance is the one object it makes.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class UdpSenderDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        #region Const

        /// <summary>
        /// Must stay above Instance, because static initializers run in textual order and the
        /// constructor reads this field.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(@"Interface", "Send UDP", 110, 6, string.Empty, "Use this block to send UDP network triggers to external systems, e.g. with a Constant Value Block.", true);

        #endregion Const

        #region Constructor

        /// <summary>
        /// Private, so Instance is the only way to obtain this factory.
        /// </summary>
        private UdpSenderDesignTimeBlockFactory()
            : base(UdpSenderBlock.Type, _hierarchyElement)
        {
        }
        #endregion Constructor

        #region Instance

        /// <summary>
        /// False, so the blocks it makes are not tied to a schedule instance selection.
        /// </summary>
        public override bool CreatesInstanceBasedBlocks => false;

        #endregion Instance

        #region Methods

        // Instances of tasks created by this factory.
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Hands position, tab, id and schedule settings to the new block, whose constructor
            // fixes the sender block type.
            return new UdpSenderDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        #endregion Methods

        #region Fields

        public static UdpSenderDesignTimeBlockFactory Instance = new UdpSenderDesignTimeBlockFactory();

        #endregion Fields
    }
}
