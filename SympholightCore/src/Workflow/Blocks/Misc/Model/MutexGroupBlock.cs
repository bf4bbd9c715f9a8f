namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.ContentModel;
    using SympholightCore.Workflow.Blocks.ContentModel.Model;
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.Descriptors;
    using System;

    /// <summary>
    /// This block simplifies control over mutex groups
    /// </summary>
    internal static class MutexGroupBlock
    {
        /// <summary>
        /// Block type descriptor assembled in the static constructor. Every descriptor below must
        /// be created before it, because the constructor hands them to the BlockType as arrays.
        /// </summary>
        public readonly static IBlockType Type;

        /// <summary>
        /// Passive input, so it is read when needed rather than pushed. Its name and display name
        /// are both "Index", the same display name as CurrentMutexGroupIndexOut.
        /// </summary>
        public readonly static Int64PortDescriptor Index;

        /// <summary>
        /// Event inputs that drive playback of the mutex group. Their order in the ports array
        /// further down sets their listed order.
        /// </summary>
        public readonly static EventInPortDescriptor Start;
        public readonly static EventInPortDescriptor Pause;
        public readonly static EventInPortDescriptor Resume;
        public readonly static EventInPortDescriptor Stop;
        public readonly static EventInPortDescriptor Next;
        /// <summary>
        /// Named Prev in code but shown as "Previous" in the designer.
        /// </summary>
        public readonly static EventInPortDescriptor Prev;

        /// <summary>
        /// Active outputs that report which sequence of the group is current. Their code names
        /// differ from their display names, so renaming one does not rename the other.
        /// </summary>
        public readonly static Int64PortDescriptor CurrentMutexGroupIndexOut;
        public readonly static StringPortDescriptor CurrentSequenceIdentifierOut;
        public readonly static StringPortDescriptor CurrentSequenceDisplayNameOut;

        /// <summary>
        /// Each of these can be either a bool input port or a block property. Both default to the
        /// property form with the value false, so neither loop option is on unless the user sets
        /// it.
        /// </summary>
        public readonly static InterchangeableInputDescriptor ContinueWithNextSequence;
        public readonly static InterchangeableInputDescriptor LoopMutexGroup;

        /// <summary>
        /// The descriptors are built once per process and shared by every block instance. Identity
        /// comparisons against these static fields therefore hold across instances.
        /// </summary>
        static MutexGroupBlock()
        {
            Index = new Int64PortDescriptor(nameof(Index), nameof(Index), PortDirection.In, AllowedPortModes.Passive);

            Start = new EventInPortDescriptor(nameof(Start), name: "Start", category: null);
            Pause = new EventInPortDescriptor(nameof(Pause), name: "Pause", category: null);
            Resume = new EventInPortDescriptor(nameof(Resume), name: "Resume", category: null);
            Stop = new EventInPortDescriptor(nameof(Stop), name: "Stop", category: null);
            Next = new EventInPortDescriptor(nameof(Next), name: "Next", category: null);
            Prev = new EventInPortDescriptor(nameof(Prev), name: "Previous", category: null);

            CurrentMutexGroupIndexOut = new Int64PortDescriptor(nameof(CurrentMutexGroupIndexOut), "Index", PortDirection.Out, AllowedPortModes.Active);

            CurrentSequenceIdentifierOut = new StringPortDescriptor(nameof(CurrentSequenceIdentifierOut), "Identifier", PortDirection.Out, AllowedPortModes.Active);
            CurrentSequenceDisplayNameOut = new StringPortDescriptor(nameof(CurrentSequenceDisplayNameOut), "Display Name", PortDirection.Out, AllowedPortModes.Active);

            ContinueWithNextSequence = new InterchangeableInputDescriptor(new BoolPortDescriptor(nameof(ContinueWithNextSequence), "Continue With Next Sequence", PortDirection.In, AllowedPortModes.Passive),
                                                              new BoolBlockPropertyDescriptor(nameof(ContinueWithNextSequence), "Continue With Next Sequence", false, description: "Continue with the next sequence when the current sequence has finished", category: "Loop Configuration"),
                                                              InterchangeableInputType.Property);
            LoopMutexGroup = new InterchangeableInputDescriptor(new BoolPortDescriptor(nameof(LoopMutexGroup), "Loop Mutex Group", PortDirection.In, AllowedPortModes.Passive),
                                                              new BoolBlockPropertyDescriptor(nameof(LoopMutexGroup), "Loop Mutex Group", false, description: "Loop the entire mutex group when the last sequence has finished", category: "Loop Configuration"),
                                                              InterchangeableInputType.Property);

            // Enable and IsEnabled come first so this block behaves like other deactivatable
            // blocks. The order of this array is the order in which the ports are declared.
            var ports = new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled,
                                                Index,
                                                Start, Pause, Resume, Stop, Next, Prev,
                                                CurrentMutexGroupIndexOut, CurrentSequenceIdentifierOut, CurrentSequenceDisplayNameOut };
            // Left empty on purpose. The only configurable values are the two interchangeable
            // inputs, whose property forms carry their own group.
            var properties = new BlockPropertyDescriptor[] { };
            var inputs = new InterchangeableInputDescriptor[] { ContinueWithNextSequence, LoopMutexGroup };

            // The third argument is false here, while both network blocks pass true.
            Type = new BlockType(nameof(MutexGroupBlock), "Mutex Group", false, ports, properties, inputs);
        }
    }

    /// <summary>
    /// Runtime specialized design time block.
    /// </summary>
    /// <seealso cref="SympholightCore.Workflow.Model.TargetBasedDesignTimeBlock" />
    internal sealed class MutexGroupDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// This block is bound to a target element through targetId, unlike the network blocks. The
        /// base receives a fixed width of 80.
        /// </summary>
        public MutexGroupDesignTimeBlock(IDesignTimeWorkflowModel owner,
                                         IBlockType type,
                                         string targetId,
                                         double posX, double posY,
                                         Guid tabView, Guid blockId,
                                         WorkflowScheduleModes scheduleMode,
                                         Guid scheduleInstance)
            : base(owner, type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }
    }

    /// <summary>
    /// Design time block factory.
    /// </summary>
    /// <seealso cref="SympholightCore.Workflow.Blocks.ContentModel.Model.ContentBasedDesignTimeBlockFactory" />
    internal sealed class MutexGroupDesignTimeBlockFactory : ContentBasedDesignTimeBlockFactory
    {
        /// <summary>
        /// Places the block under "Sequence" in the block palette. The description text is what
        /// users see there.
        /// </summary>
        private static readonly HierarchyElement _mutexGroupHierarchyElement = new HierarchyElement("Sequence",
                                                                                                    "Mutex Group",
                                                                                                    80,
                                                                                                    10,
                                                                                                    string.Empty,
                                                                                                    "Use this block to control Mutex Groups, e.g. to jump to the next Sequence within the same Mutex Group.",
                                                                                                    true, true, false);

        /// <summary>
        /// Ties this block type to MutexGroup.Class, so the factory is content-based and needs the
        /// design-time content and the workflow model.
        /// </summary>
        public MutexGroupDesignTimeBlockFactory(DesignTimeContent designTimeContent, IDesignTimeWorkflowModel workflowModel)
            : base(MutexGroupBlock.Type, MutexGroup.Class, designTimeContent, workflowModel, _mutexGroupHierarchyElement)
        {
        }

        /// <summary>
        /// Media based implementation. Sequences are created during runtime and, thus, such block have no corresponding
        /// design time block. In other words, the block itself will create design time blocks for referenced sequences.
        /// </summary>
        /// <value>
        ///   <c>true</c> if created sequences; otherwise, <c>false</c>.
        /// </value>
        public override bool CreatesInstanceBasedBlocks => true;

        /// <summary>
        /// Creates the design time block corresponding to the block type specified in the
        /// constructor.
        /// </summary>
        /// <param name="owner">The design time workflow model the result should belong to.</param>
        /// <param name="targetId">
        /// The workflow content model's identifier of the referenced configuration
        /// element the block references to.
        /// </param>
        /// <param name="posX">The initial X position of the design time block.</param>
        /// <param name="posY">The initial Y position of the design time block.</param>
        /// <param name="tabView">The editor tab page the block will be contained to.</param>
        /// <param name="blockId">
        /// The identifier of the <see cref="IDesignTimeBlock"/> for
        /// exact identification.
        /// </param>
        /// <param name="scheduleMode">
        /// The identifier specifying the schedule mode
        /// </param>
        /// <param name="scheduleInstance">
        /// Each schedule has an identifier, too, for exact identification
        /// </param>
        /// <returns>
        /// The newly create design time block.
        /// </returns>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            => new MutexGroupDesignTimeBlock(owner, MutexGroupBlock.Type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
    }
}
