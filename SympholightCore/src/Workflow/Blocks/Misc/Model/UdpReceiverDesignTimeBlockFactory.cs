/*
 * Singleton factory that lists the UDP receiver under Interface in the block hierarchy and creates
 * its design-time blocks. The private constructor binds it to the receiver block type and
 * hierarchy entry, and Instance is the one object it makes.
 */
using System;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class UdpReceiverDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        #region Const

        /// <summary>
        /// Must stay above Instance: static initializers run in textual order, so a later position
        /// would pass null to the base constructor.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(@"Interface", "Receive UDP", 110, 7, string.Empty, "Use this block to receive external UDP network triggers that can be processed in other blocks, e.g. the Switch Case Block.", true);

        #endregion Const

        #region Constructor

        /// <summary>
        /// Private, so Instance is the only way to obtain this factory.
        /// </summary>
        private UdpReceiverDesignTimeBlockFactory()
            : base(UdpReceiverBlock.Type, _hierarchyElement)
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
            // Hands position, tab, id and schedule settings to the new block; the block type is
            // fixed by that block's own constructor.
            return new UdpReceiverDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        #endregion Methods

        #region Fields

        public static UdpReceiverDesignTimeBlockFactory Instance = new UdpReceiverDesignTimeBlockFactory();

        #endregion Fields
    }
}
