using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    //! @cond Doxygen_Suppress
    internal static class TemplateOutputBlock
    {
        public static readonly IBlockType Type;

        public static readonly DynamicPortDescriptor OutputValuePort;
        public static readonly EventInPortDescriptor OutputEventPort;

        public static readonly StringBlockPropertyDescriptor OutputNameProperty;
        public static readonly EnumBlockPropertyDescriptor<PossiblePortModes> AllowedPortModesProperty;
        public static readonly EnumBlockPropertyDescriptor<PortType> PortTypeProperty;

        static TemplateOutputBlock()
        {
            // The port direction is In and the mode is Passive: the output block receives a value
            // from inside the template. It has no property category.
            OutputValuePort = new DynamicPortDescriptor(
                "OutputValue",
                "Output Value",
                PortDirection.In,
                AllowedPortModes.Passive,
                null,
                1,
                1,
                AllDataTypes.List);

            // This is the event form of the output. At most one of the value port and the event
            // port exists at a time.
            OutputEventPort = new EventInPortDescriptor(
                "OutputEvent",
                "Output Event",
                null);

            //configuration properties
            OutputNameProperty = new StringBlockPropertyDescriptor("OutputName", "Name", "Output", 
                WorkflowPropertyAccess.DesignTimeOnly, "Sets the output name which is displayed at the template block.", 
                "Output Configuration");

            OutputNameProperty.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(false)); // don't display name property in its group - the name should only be set via the block name action box!

            // between states the port mode can only be changed if allowed
            // the documentation for port units gives the example how to go on with the connections when the port mode changes
            AllowedPortModesProperty = new EnumBlockPropertyDescriptor<PossiblePortModes>("AllowedPortModes", "Allowed Port Modes",PossiblePortModes.Both, 
                WorkflowPropertyAccess.DesignTimeOnly, "Defines the possible port modes.", 
                "Output Configuration");

            // Unlike on the input block, the port type here is design-time only.
            PortTypeProperty = new EnumBlockPropertyDescriptor<PortType>("PortType", "Port Type", PortType.Data,
                WorkflowPropertyAccess.DesignTimeOnly, "Defines whether this port is a data port or an event port.", 
                "Output Configuration");

            IPortDescriptor[] portDescriptors = new IPortDescriptor[] { OutputValuePort };

            // The order matters. SwitchToEventPort removes index 2, which is AllowedPortModes.
            BlockPropertyDescriptor[] propertyDescriptors = new BlockPropertyDescriptor[] {
                OutputNameProperty, PortTypeProperty, AllowedPortModesProperty
            };

            Type = new BlockType(@"TemplateOutput", "Output", true, portDescriptors, propertyDescriptors);
        }
    }
    //! @endcond
}
