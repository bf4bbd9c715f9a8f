using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Alternates between two <see cref="EventOutPortDescriptor"/>s every time it is fired.
    /// Can be used to create toggle-buttons etc.
    /// </summary>
    internal static class ToggleBlock
    {
        /// <summary>
        /// Type of the Toggle block.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Contains the current state
        /// </summary>
        public static readonly BoolPortDescriptor StatePort = new BoolPortDescriptor
            (
            "State", "State", PortDirection.Out, AllowedPortModes.Active, null
            );

        /// <summary>
        /// Trigger to change the state.
        /// </summary>
        public static readonly EventInPortDescriptor TriggerPort = new EventInPortDescriptor
            (
            "Trigger", "Toggle", null
            );

        /// <summary>
        /// Triggered if State is set to true.
        /// </summary>
        public static readonly EventOutPortDescriptor TriggeredPort = new EventOutPortDescriptor
            (
            "Triggered", "On True", null
            );

        /// <summary>
        /// Triggered if the State is set to false.
        /// </summary>
        public static readonly EventOutPortDescriptor ReleasedPort = new EventOutPortDescriptor
            (
            "Released", "On False", null
            );

        /// <summary>
        /// Controls the initial state of the <see cref="TriggeredPort"/>.
        /// Can be used to determine whether the Triggered port will fire a project start.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor InitialStateProperty = new BoolBlockPropertyDescriptor
            (
            "InitialState", "Initial State", false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial state of the \"State\" output port. Enable to fire the Triggered EventOut on project start."
            );

        /// <summary>
        /// Performs static initialization of the Toggle block.
        /// </summary>
        static ToggleBlock()
        {
            // These ports are listed without Enable, so the Toggle block cannot be deactivated
            // through a port.
            var portDescriptors = new IPortDescriptor[]
				{
                    StatePort,
                    TriggerPort,
                    TriggeredPort,
                    ReleasedPort,
				};

            var propertyDescriptors = new BlockPropertyDescriptor[]
				{
                    InitialStateProperty,
				};

            // The type id "TriggerControl" differs from the display name "Toggle"; saved workflows
            // refer to the id, so it has to stay the same.
            Type = new BlockType("TriggerControl", "Toggle", true, portDescriptors, propertyDescriptors);
        }
    }
}
