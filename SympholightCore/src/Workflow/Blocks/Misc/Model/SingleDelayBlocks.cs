/*
 * Describes the Single Delay block: a state output, a trigger input, Started and Elapsed event
 * outputs, and a delay time read either from a passive double port or from a property. The
 * descriptors are built in the static constructor before the block type that uses them. The
 * design-time block adds nothing to its base, and a singleton factory creates it, ignoring
 * targetId.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class SingleDelayBlock
    {
        public static readonly IBlockType Type;

        public static readonly BoolPortDescriptor StatePort;
        public static readonly EventInPortDescriptor TriggerPort;
        public static readonly EventOutPortDescriptor TriggeredPort;
        public static readonly EventOutPortDescriptor ReleasedPort;

        /// <summary>
        /// One day, 86400 seconds, minus one millisecond, so the delay stays below 24 hours.
        /// </summary>
        public const double MaxDelayTimeInSeconds = 86399.999;

        public static readonly InterchangeableInputDescriptor HoldTimeInput;

        static SingleDelayBlock()
        {
            StatePort = new BoolPortDescriptor(
                "State",
                "State",
                PortDirection.Out,
                AllowedPortModes.Active
            );

            TriggerPort = new EventInPortDescriptor("Trigger", "Trigger", null);
            TriggeredPort = new EventOutPortDescriptor("Triggered", "Started", null);
            ReleasedPort = new EventOutPortDescriptor("Released", "Elapsed", null);

            // The delay starts in property mode with 1 second; when it is switched to the port,
            // that port only accepts passive mode.
            HoldTimeInput = new InterchangeableInputDescriptor(
                new DoublePortDescriptor(
                    "HoldTime",
                    "Delay Time",
                    PortDirection.In,
                    AllowedPortModes.Passive
                ),
                new DoubleBlockPropertyDescriptor(
                    "HoldTime",
                    "Delay Time",
                    1,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The time in seconds after which the state will be reset after it has been set."
                ),
                InterchangeableInputType.Property
            );

            IPortDescriptor[] portEntries =
            {
                StatePort,
                TriggerPort,
                TriggeredPort,
                ReleasedPort
            };

            // The 0.1 to 86399.999 second range is attached to the property descriptor only, not
            // to the port.
            HoldTimeInput.PropertyDescriptor.AddAttributes(new BlockPropertyValueRangeAttribute(0.1, MaxDelayTimeInSeconds));

            InterchangeableInputDescriptor[] inputs =
            {
                HoldTimeInput
            };

            // The block has no standalone properties; its only property comes from the HoldTime
            // input.
            Type = new BlockType(
                "ToggleDelay",
                "Single Delay",
                true,
                portEntries,
                null,
                inputs
            );
        }
    }

    internal sealed class SingleDelayDesignTimeBlock : DesignTimeBlock
    {
        public SingleDelayDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : base(owner, SingleDelayBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }

    internal sealed class SingleDelayDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Process", "Single Delay", 70, 10, string.Empty, "Use this block to react on an event a certain time after it has been triggered.", true);
        public static SingleDelayDesignTimeBlockFactory Instance = new SingleDelayDesignTimeBlockFactory();

        private SingleDelayDesignTimeBlockFactory() : base(SingleDelayBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SingleDelayDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
