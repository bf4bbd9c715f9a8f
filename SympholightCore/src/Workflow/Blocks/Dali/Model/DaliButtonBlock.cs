/*
 * Describes the DALI button workflow block: a static type with one boolean output and six event
 * outputs, a design-time block built on that type, and a factory that creates such blocks for
 * layout targets. The port descriptors are created first. CreateBlockType then attaches a resume
 * attribute to the pressed-state port and puts all seven ports into the block type stored in Type.
 * The factory hands Type and its palette entry to its base class. For each new block it looks up
 * the target's hardware id before building the design-time block.
 */
using SympholightCore.Properties;
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    internal static class DaliButtonBlock
    {
        #region Ports

        /// <summary>
        /// Boolean output for the pressed state, with one connection as both the minimum and
        /// maximum. It is the only port in this block that CreateBlockType gives a
        /// resume-after-pause attribute.
        /// </summary>
        public static readonly BoolPortDescriptor IsPressed =
            new BoolPortDescriptor("IsPressed",
                "Is Pressed",
                PortDirection.Out,
                AllowedPortModes.Active,
                null,
                PortDescriptor.DEFAULT_MIN_CONNECTIONS_1,
                PortDescriptor.DEFAULT_MAX_CONNECTIONS_1);
        /// <summary>
        /// The six event outputs from here on get no extra attributes and are listed after
        /// IsPressed in the block type.
        /// </summary>
        public static readonly EventOutPortDescriptor ShortPush =
            new EventOutPortDescriptor("ShortPush",
                "Short Push");
        public static readonly EventOutPortDescriptor LongPushStart =
            new EventOutPortDescriptor("LongPushStart",
                "Long Push Start");
        public static readonly EventOutPortDescriptor LongPushStop =
            new EventOutPortDescriptor("LongPushStop",
                "Long Push Stop");
        public static readonly EventOutPortDescriptor DoublePress =
            new EventOutPortDescriptor("DoublePress",
                "Double Press");
        public static readonly EventOutPortDescriptor SwitchOn =
            new EventOutPortDescriptor("SwitchOn",
                "Switch On");
        public static readonly EventOutPortDescriptor SwitchOff =
            new EventOutPortDescriptor("SwitchOff",
                "Switch Off");
        #endregion

        #region Block Type

        /// <summary>
        /// The related block type.
        /// </summary>
        public static readonly IBlockType Type =
            CreateBlockType();

        /// <summary>
        /// Factory method to create a related block type.
        /// </summary>
        /// <returns>The block type.</returns>
        private static IBlockType CreateBlockType()
        {
            #region Ports

            // Runs once, during static initialization of the class. Type is declared after the
            // port fields, so static initializers in textual order have already set them; moving
            // Type above them would leave these references null here.
            foreach (IPortDescriptor port in new IPortDescriptor[]
            {
                IsPressed
            })
            {
                // PushPortValue is the resume behaviour chosen for the pressed state, while the
                // generic input block uses ScheduleBlock for its value ports.
                port.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));
            }

            #endregion

            #region Block Type

            // This array holds every port of the block: IsPressed first, then the six events in
            // declaration order.
            var portDescriptors = new IPortDescriptor[]
            {

                #region Out

                IsPressed,

                #endregion

                #region Event Out

                ShortPush,
                LongPushStart,
                LongPushStop,
                DoublePress,
                SwitchOn,
                SwitchOff

                #endregion
            };

            return new BlockType(
                "DaliButton",
                "DALI Button",
                false,
                portDescriptors);

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// Adds no behaviour of its own; it only fixes the block type to DaliButtonBlock.Type and
    /// forwards every other argument to the target-based base class.
    /// </summary>
    internal sealed class DaliButtonDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        public DaliButtonDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            string hardwareId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        : base(owner, DaliButtonBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }
    }

    internal sealed class DaliButtonDesignTimeBlockFactory : LayoutDeviceBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Static, so every factory instance shares one palette entry, filed under the DALI group
        /// with the name Button.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "DALI",
                "Button",
            90,
            2,
            string.Empty,
            "Use this block to include DALI buttons in the Workflow Designer, e.g. to switch on/off lights based on button presses. This block can be combined with the Toggle Delay or Toggle Control block.",
            true,
            true
        );

        public DaliButtonDesignTimeBlockFactory(
            IDevicesManager devicesManager,
            WorkflowShowTopologyObserver topologyObserver,
            IEnumerable<ISystemDeviceType> deviceTypes,
            IDesignTimeWorkflowModel workflowModel,
            ISynchronizationTarget synchronizationTarget)
        : base(DaliButtonBlock.Type, devicesManager, topologyObserver, deviceTypes, workflowModel, synchronizationTarget, _hierarchyElement)
        {
        }

        /// <summary>
        /// Called by the base factory to build one block. Position, tab, id and schedule settings
        /// pass through unchanged.
        /// </summary>
        protected override IDesignTimeBlock OnCreateDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
        {
            // The hardware id is not supplied by the caller; it is resolved from targetId through
            // the base class just before construction.
            return new DaliButtonDesignTimeBlock(owner, targetId, GetHardwareIdForTarget(targetId), posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }

}
