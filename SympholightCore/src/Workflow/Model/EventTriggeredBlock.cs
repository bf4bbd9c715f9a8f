namespace SympholightCore.Workflow.Model
{
    using Descriptors;

    /// <summary>
    /// The event based block is used in event based and hybrid workflows and supports both modes of execution.
    /// The block can freely choose whether to run in event driven or data flow mode. In event based mode, the block optimally
    /// runs only once per event.
    /// </summary>
    internal static class EventTriggeredBlock
    {
        /// <summary>
        /// This must stay in step with the properties the static constructor creates, currently
        /// only IsEventBased.
        /// </summary>
        public const int NumberOfProperties = 1;

        public const int NumberOfPorts = 1;

        /// <summary>
        /// Descriptors for the required ports of the event based block.
        /// </summary>
        public static readonly EventInPortDescriptor RunEvent;

        /// <summary>
        /// IsEventBased defaults to false, so a new block starts in data-flow mode without the run
        /// port.
        /// </summary>
        static EventTriggeredBlock()
        {
            IsEventBased = new BoolBlockPropertyDescriptor(
                            "IsEventBased",
                            "Is event based",
                            false,
                            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                            "Configures the block to run event based or data flow based.");

            RunEvent =
                new EventInPortDescriptor(
                    "RunEvent",
                    "Run");

            // Marks the run port so that its input values are not queued.
            RunEvent.AddAttributes(new PortInputValuesUnqueuedAttribute());
        }

        /// <summary>
        /// Descriptors for the required properties of the event based block.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor IsEventBased;
    }
}
