/*
 * Defines the data changed trigger block and its design-time wiring. The static class builds the
 * block type from one object input port and one event output. The design-time block binds that
 * type with no extra state, and one shared factory creates such blocks and lists them under
 * "Trigger" in the palette hierarchy.
 */
using System;
using System.Collections.Generic;

using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class DataChangedEventBlock
    {
        public static readonly IBlockType Type;
        public static readonly ObjectPortDescriptor InputPort;
        public static readonly EventOutPortDescriptor OutputEvent;


        /// <summary>
        /// The ports are created first because the block type below takes them in an array; the
        /// type passes null for both its property list and its interchangeable input list.
        /// </summary>
        static DataChangedEventBlock()
        {
            // The input uses the object descriptor and allows only passive mode.
            InputPort = new ObjectPortDescriptor(
                "Data",
                "Data",
                PortDirection.In,
                AllowedPortModes.Passive,
                null,
                1,
                1);

            OutputEvent = new EventOutPortDescriptor(
                "DataChanged",
                "Data Changed",
                null);

            // Initialize Port List
            IPortDescriptor[] ports = new IPortDescriptor[]
            {
                DataChangedEventBlock.InputPort,
                DataChangedEventBlock.OutputEvent
            };

            // Initialize Block Type
            Type = new BlockType(
                "DataChanged",
                "Data Changed Trigger",
                false,
                ports,
                null,
                null);
        }
    }

    internal sealed class DataChangedEventDesignTimeBlock : DesignTimeBlock
    {
        public DataChangedEventDesignTimeBlock(IDesignTimeWorkflowModel owner, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, DataChangedEventBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }

    internal sealed class DataChangedEventDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private DataChangedEventDesignTimeBlockFactory()
            : base(DataChangedEventBlock.Type, _hierarchyElement)
        {
        }

        public override Boolean CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        /// <summary>
        /// targetId is ignored; each call returns a new block with the given position, tab,
        /// identity and schedule data.
        /// </summary>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, String targetId, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new DataChangedEventDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }

        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "Trigger",
            "Data Changed Trigger",
            10,
            10,
            String.Empty,
            "Use this block to react on any changes that are related to a dedicated port, e.g. if a Sequence Opacity changes.",
            true,
            true,
            false);

        /// <summary>
        /// Declared after _hierarchyElement, whose initializer therefore runs first, so the base
        /// constructor receives the built element and not null.
        /// </summary>
        public static DataChangedEventDesignTimeBlockFactory Instance = new DataChangedEventDesignTimeBlockFactory();
    }
}
