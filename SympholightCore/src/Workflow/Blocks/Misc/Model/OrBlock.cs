/*
 * Defines the OR logic block: a static descriptor class with one bool output and two properties, a
 * design-time block that keeps its bool inputs in line with the input-count property, and a
 * factory that creates it. The inputs are not in the block type; each block adds or removes
 * interchangeable inputs from its constructor and whenever the count changes. The invert property
 * only changes the output port's prefix in the design view.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class OrBlock
    {
        /// <summary>
        /// Built once in the static constructor from the output and property descriptors; it lists
        /// no input ports.
        /// </summary>
        public static readonly IBlockType Type;

        public static readonly BoolPortDescriptor Output;
        public static readonly Int64BlockPropertyDescriptor PropertyNumberOfInputPorts;
        public static readonly BoolBlockPropertyDescriptor PropertyInvertOutput;

        static OrBlock()
        {
            // The single output, named "Result", allows both port modes.
            Output = new BoolPortDescriptor(
                "Result",
                "Result",
                PortDirection.Out,
                AllowedPortModes.Both,
                null,
                1,
                1);

            // Defaults to 2, the smallest count the design-time block keeps.
            PropertyNumberOfInputPorts = new Int64BlockPropertyDescriptor(
                nameof(PropertyNumberOfInputPorts),
                "Number Of Input Ports",
                2,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The number of input ports.");

            // Defaults to false; when true, the output port is shown with the "Inverted" prefix.
            PropertyInvertOutput = new BoolBlockPropertyDescriptor(
                nameof(PropertyInvertOutput),
                "Invert Output",
                false,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "If set to 'true' the output value will be inverted (NOR behavior)");

            var outputDescriptors = new IPortDescriptor[]
            {
                Output
            };

            BlockPropertyDescriptor[] propertyDescriptors = {
                 PropertyNumberOfInputPorts, PropertyInvertOutput
            };

            // fetchAndPropagatePortValuesOnConnect is true here, unlike the periodic trigger and
            // PID types.
            Type = new BlockType(
                identifier: "OrOperator",
                displayName: "OR",
                fetchAndPropagatePortValuesOnConnect: true,
                ports: outputDescriptors,
                properties: propertyDescriptors);
        }
    }

    /// <summary>
    /// Design-time OR block that owns a variable number of interchangeable bool inputs.
    /// </summary>
    internal sealed class OrDesignTimeBlock : DesignTimeBlock
    {
        public OrDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            double posX,
            double posY,
            System.Guid tabView,
            System.Guid blockId,
            WorkflowScheduleModes scheduleMode,
            System.Guid scheduleInstance)
                : base(owner,
                    OrBlock.Type,
                    posX,
                    posY,
                    tabView,
                    blockId,
                    scheduleMode,
                    scheduleInstance,
                    80)
        {
            // set initial number of inputs -> should be greater than or equal to 2
            var numberOfInputs = (int)GetPropertyValue<long, long>(OrBlock.PropertyNumberOfInputPorts);
            // The inputs are built at construction from the current property value, which is 2
            // unless set otherwise.
            ChangeNumberOfInputs(numberOfInputs);
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            if (property.Descriptor == OrBlock.PropertyNumberOfInputPorts)
            {
                var numberOfInputs = (int)GetPropertyValue<long, long>(OrBlock.PropertyNumberOfInputPorts);
                // A count below 2 is not applied: the property is set back to 2 and no inputs
                // change in this call.
                if (numberOfInputs < 2)
                {
                    SetPropertyValue<long, long>(OrBlock.PropertyNumberOfInputPorts, 2);
                }
                else
                {
                    ChangeNumberOfInputs(numberOfInputs);
                }
            }
            else if (property.Descriptor == OrBlock.PropertyInvertOutput)
            {
                // The new value comes from the property passed in rather than from a fresh read.
                bool invertedOutput = (bool)property.Value;
                var output = GetPort(OrBlock.Output);
                output.Prefix = invertedOutput ? "Inverted" : string.Empty;
            }
        }

        private void ChangeNumberOfInputs(int numberOfInputs)
        {
            // A negative count is treated as 0 before any inputs are removed.
            if (numberOfInputs < 0)
            {
                numberOfInputs = 0;
            }

            // The inputs are copied, so the count below does not change while inputs are added or
            // removed.
            var currentInterchangeableInputs = new System.Collections.Generic.List<IDesignTimeInterchangeableInput>(InterchangeableInputs);

            // Remove ports, if there are to many
            if (currentInterchangeableInputs.Count >= numberOfInputs)
            {
                // Surplus inputs are removed from the end: 5 inputs and a target of 3 removes 2
                // starting at index 3; equal counts remove none.
                RemoveInterchangeableInputs(numberOfInputs, currentInterchangeableInputs.Count - numberOfInputs);
            }
            else
            {
                var arrayOfInterchangeableInputDescriptors = new System.Collections.Generic.List<
                    InterchangeableInputDescriptor>();

                // New inputs continue from the current count: going from 2 to 4 adds indices 2 and
                // 3, named by GenerateInputChar.InputName(i).
                for (var i = currentInterchangeableInputs.Count; i < numberOfInputs; i++)
                {
                    // Each input pairs a bool port with a bool property of the same name, which
                    // defaults to false, and starts in port mode.
                    arrayOfInterchangeableInputDescriptors.Add
                    (
                            new InterchangeableInputDescriptor(
                                    new BoolPortDescriptor(
                                            GenerateInputChar.InputName(i),
                                            GenerateInputChar.InputName(i),
                                            PortDirection.In,
                                            AllowedPortModes.Both,
                                            null,
                                            1,
                                            1
                                        ),
                                    new BoolBlockPropertyDescriptor(
                                            GenerateInputChar.InputName(i),
                                            GenerateInputChar.InputName(i),
                                            false,
                                            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                            "Input"),
                                    InterchangeableInputType.Port)
                        );
                }
                // All missing inputs are added in one call, in index order.
                AddInterchangeableInputs(CreateDesignTimeInterchangableInputs(arrayOfInterchangeableInputDescriptors));
            }
        }
    }
        /// <summary>
        /// Factory for the OR block, listed under "Logic"; the block type and hierarchy entry are
        /// shared by every block it creates.
        /// </summary>
        internal sealed class OrDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new(
            "Logic",
            "OR",
            60, 4,
            string.Empty,
            "Use this block if you want to combine two or more conditions: \r\nOnly if one or more inputs are true, the output will be true.",
            true, true, false);
        public OrDesignTimeBlockFactory()
            : base(OrBlock.Type, _hierarchyElement) { }

        public override bool CreatesInstanceBasedBlocks => false;

        /// <summary>
        /// Shared instance created once when the class is initialized.
        /// </summary>
        public static OrDesignTimeBlockFactory Instance = new();

        internal override IDesignTimeBlock
            CreateDesignTimeBlock(IDesignTimeWorkflowModel owner,
                      string targetId,
                      double posX,
                      double posY,
                      System.Guid tabView,
                      System.Guid blockId,
                      WorkflowScheduleModes scheduleMode,
                      System.Guid scheduleInstance)
        {
            // targetId is not passed on; each call creates a new OrDesignTimeBlock.
            return new OrDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
