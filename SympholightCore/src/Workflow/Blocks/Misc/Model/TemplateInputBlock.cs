using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    //! @cond Doxygen_Suppress
    internal static class TemplateInputBlock
    {
        public static readonly IBlockType Type;

        public static readonly string CategoryInputConfiguration;
        public static readonly string CategoryInputValue;
        
        public static readonly DynamicPortDescriptor InputValuePort;
        public static readonly EventOutPortDescriptor InputEventPort;

        public static readonly StringBlockPropertyDescriptor InputNameProperty;
        public static readonly EnumBlockPropertyDescriptor<InputType> InputTypeProperty;
        public static readonly EnumBlockPropertyDescriptor<PossiblePortModes> AllowedPortModesProperty;
        public static readonly EnumBlockPropertyDescriptor<PortType> PortTypeProperty;

        /// <summary>
        /// All descriptors are created here once and shared by every template input block. The
        /// design-time block compares against these exact instances by reference.
        /// </summary>
        static TemplateInputBlock()
        {
            CategoryInputConfiguration = "Input Configuration";
            CategoryInputValue = "Input Value";

            // The port direction is Out: the input block emits its value into the template's
            // interior. Any data type from AllDataTypes.List is allowed, and the concrete type
            // drives the initial value property.
            InputValuePort = new DynamicPortDescriptor("InputValue", "Input Value", PortDirection.Out, AllowedPortModes.Active, 
                CategoryInputValue, 1, 1, AllDataTypes.List);

            // This is the event form of the same input. At most one of the value port and the
            // event port exists on a block at any time.
            InputEventPort = new EventOutPortDescriptor("InputEvent", "Input Event", null);

            // After a pause, the current value is pushed again so connected blocks get the last
            // known input.
            InputValuePort.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));

            //configuration properties
            InputNameProperty = new StringBlockPropertyDescriptor("InputName", "Name", "Input", 
                WorkflowPropertyAccess.DesignTimeOnly, "Sets the input name which is displayed at the template block.", 
                CategoryInputConfiguration);

            InputNameProperty.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(false)); // don't display name property in its group - the name should only be set via the block name action box!

            // input type can only be input or port (CAN'T CHANGE IT DURING RUNTIME!)
            InputTypeProperty = new EnumBlockPropertyDescriptor<InputType>("InputType", "Input Type", InputType.Port,
                WorkflowPropertyAccess.DesignTimeOnly, "Defines whether this input is a port, a property or can be changed by the user (input).", 
                CategoryInputConfiguration);

            // between states the port mode can only be changed if allowed
            // the documentation for port units gives the example how to go on with the connections when the port mode changes
            AllowedPortModesProperty = new EnumBlockPropertyDescriptor<PossiblePortModes>("AllowedPortModes", "Allowed Port Modes", PossiblePortModes.Both, 
                WorkflowPropertyAccess.DesignTimeOnly, "Defines the possible port modes.", 
                CategoryInputConfiguration);

            // Unlike the other configuration properties, this one can be read at runtime.
            PortTypeProperty = new EnumBlockPropertyDescriptor<PortType>("PortType", "Port Type", PortType.Data,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Defines whether this port is a data port or an event port.", 
                CategoryInputConfiguration);

            // Only the data port is declared at first. The event port is swapped in when PortType
            // changes.
            IPortDescriptor[] portDescriptors = new IPortDescriptor[] { InputValuePort };

            // The order matters. SwitchToEventPort removes indices 2 and 3, which are InputType
            // and AllowedPortModes, so InputName and PortType must stay first.
            BlockPropertyDescriptor[] propertyDescriptors = new BlockPropertyDescriptor[] {
                InputNameProperty, PortTypeProperty, InputTypeProperty, 
                AllowedPortModesProperty
            };

            Type = new BlockType(@"TemplateInput", "Input", true, portDescriptors, propertyDescriptors);
        }
    }
    //! @endcond
}
