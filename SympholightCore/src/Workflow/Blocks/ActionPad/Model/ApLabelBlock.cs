/*
 * Declares the shape of the text label block once, in a static constructor: a text input and a
 * visibility input, each of which can be a port or a design-time property, plus text and
 * visibility outputs. The descriptors are built, grouped into the ports and interchangeable input
 * arrays and given attributes. Only then are they wrapped into the BlockType stored in Type, which
 * other code reads as ApLabelBlock.Type.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal static class ApLabelBlock
    {
        public static readonly IBlockType Type;

        public static readonly InterchangeableInputDescriptor Text;
        public static readonly StringPortDescriptor TextOut;
        public static readonly InterchangeableInputDescriptor VisibleIn;
        public static readonly BoolPortDescriptor IsVisibleOut;

        static ApLabelBlock()
        {
            // The port and the property use the same id "Text" and the same name. The input starts
            // as a port, and the property form defaults to an empty string.
            Text = new InterchangeableInputDescriptor(
                portDescriptor: new StringPortDescriptor(
                    id: "Text",
                    name: "Text In",
                    direction: PortDirection.In,
                    modes: AllowedPortModes.Both),
                blockProperty: new StringBlockPropertyDescriptor(
                    id: "Text",
                    name: "Text In",
                    defaultValue: String.Empty,
                    access: WorkflowPropertyAccess.DesignTimeRuntimeReadable),
                type: InterchangeableInputType.Port);
            TextOut = new StringPortDescriptor(
                id: "TextOut",
                name: "Text Out",
                direction: PortDirection.Out,
                modes: AllowedPortModes.Both);

            VisibleIn = new InterchangeableInputDescriptor(
                portDescriptor: new BoolPortDescriptor(
                    id: "VisibleIn",
                    name: "Visible",
                    direction: PortDirection.In,
                    modes: AllowedPortModes.Both),
                blockProperty: new BoolBlockPropertyDescriptor(
                    id: "VisibleIn",
                    name: "Visible",
                    defaultValue: true,
                    access: WorkflowPropertyAccess.DesignTimeRuntimeReadable),
                type: InterchangeableInputType.Port);
            IsVisibleOut = new BoolPortDescriptor(
                id: "IsVisibleOut",
                name: "Is Visible",
                direction: PortDirection.Out,
                modes: AllowedPortModes.Both);

            // Only the outputs go here. The two inputs reach the BlockType through the
            // interchangeable inputs array, and properties is passed as null.
            IPortDescriptor[] ports = new IPortDescriptor[]
            {
                TextOut,
                IsVisibleOut
            };

            InterchangeableInputDescriptor[] ins = new InterchangeableInputDescriptor[]
            {
                Text,
                VisibleIn
            };

            // Attributes are added after the arrays are filled. The arrays hold these same
            // instances, so the BlockType built below still receives the attributes.
            Text.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            VisibleIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

            TextOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(resumeAfterPauseBehavior: ResumeAfterPauseBehavior.ScheduleBlock));
            IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(resumeAfterPauseBehavior: ResumeAfterPauseBehavior.ScheduleBlock));
            Type = new BlockType(
                identifier: "ApLabelBlock",
                displayName: "Text Label",
                fetchAndPropagatePortValuesOnConnect: true,
                ports: ports,
                properties: null,
                interchangableInputs: ins);
        }
    }
}
