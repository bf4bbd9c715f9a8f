/*
 * Single shared factory that places the network sender block under the "Interface" group in the
 * block hierarchy and creates a NetworkSenderDesignTimeBlock for each request.
 */
using SympholightCore.Workflow.Model;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class NetworkSenderDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Hierarchy entry: category, the block type's display name, two numeric values, an empty
        /// string, the help text and three flags.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new(
            "Interface",
            NetworkSenderBlock.Type.DisplayName,
            110, 40,
            string.Empty,
            "Use this block to send data from configured input ports to the network.",
            true, true, false);
        /// <summary>
        /// The constructor is private, so Instance is the only factory object.
        /// </summary>
        private NetworkSenderDesignTimeBlockFactory()
            : base(NetworkSenderBlock.Type, _hierarchyElement) { }

        public override bool CreatesInstanceBasedBlocks => false;

        public static NetworkSenderDesignTimeBlockFactory Instance = new();

        internal override IDesignTimeBlock
            CreateDesignTimeBlock(IDesignTimeWorkflowModel owner,
                      string targetId,
                      double posX,
                      double posY,
                      Guid tabView,
                      Guid blockId,
                      WorkflowScheduleModes scheduleMode,
                      Guid scheduleInstance)
        {
            // targetId is not passed on; every block gets the same type.
            return new NetworkSenderDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
