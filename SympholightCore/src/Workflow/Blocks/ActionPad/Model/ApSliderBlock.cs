/*
 * Declares the fader block: a dynamic input and output that each accept double or 64-bit integer
 * values, two boolean options governing how input values are handled, and the usual visibility
 * input and output. As in the other ActionPad block classes, the static constructor creates each
 * descriptor and gathers them into ports, properties and interchangeable input arrays. It then
 * attaches attributes and finally stores the resulting BlockType in Type.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Model.Blocks;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal static class ApSliderBlock
    {
        public static readonly IBlockType Type;

        public static readonly DynamicPortDescriptor Input;
        public static readonly DynamicPortDescriptor Output;

        public static readonly BoolBlockPropertyDescriptor OutPortFollowsOnlyUserInteraction;
        public static readonly BoolBlockPropertyDescriptor ReactOnlyOnInValueChanges;

        public static readonly InterchangeableInputDescriptor VisibleIn;
        public static readonly BoolPortDescriptor IsVisibleOut;

        static ApSliderBlock()
        {
            // A dynamic port with two supported data types rather than a fixed type. It accepts
            // only passive mode, while the output below accepts only active mode.
            Input = new DynamicPortDescriptor(
                id: "FaderInput",
                name: "Fader Input",
                direction: PortDirection.In,
                modes: AllowedPortModes.Passive,
                supportedDataTypes: new IBlockDataType[]
                {
                    DoubleBlockProperty.Type,
                    Int64BlockProperty.Type
                });
            Output = new DynamicPortDescriptor(
                id: "FaderOut",
                name: "Fader Output",
                direction: PortDirection.Out,
                modes: AllowedPortModes.Active,
                supportedDataTypes: new IBlockDataType[]
                {
                    DoubleBlockProperty.Type,
                    Int64BlockProperty.Type
                });

            // Defaults to true. Per its description, the output then follows only ActionPad
            // actions and not values arriving at the input port.
            OutPortFollowsOnlyUserInteraction = new BoolBlockPropertyDescriptor(
                id: "OutPortFollowsOnlyUserInteraction",
                name: "Changes from ActionPad only",
                defaultValue: true,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "When set to true, the output value ports will only set by the ActionPad actions, not by input port values.");
            // Also true by default, so per its description an input value that has not changed is
            // not processed again.
            ReactOnlyOnInValueChanges = new BoolBlockPropertyDescriptor(
                id: "ReactOnlyOnInValueChanges",
                name: "React only on Value Changes",
                defaultValue: true,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "When set to true, the input port value will only processed on changed value.");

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

            // Unlike in the label and password blocks, the data ports are plain ports here, not
            // interchangeable inputs; only visibility is interchangeable.
            IPortDescriptor[] ports = new IPortDescriptor[]
            {
                Input,
                Output,
                IsVisibleOut
            };

            BlockPropertyDescriptor[] properties = new BlockPropertyDescriptor[]
            {
                OutPortFollowsOnlyUserInteraction,
                ReactOnlyOnInValueChanges
            };

            InterchangeableInputDescriptor[] ins = new InterchangeableInputDescriptor[]
            {
                VisibleIn
            };

            // All four ports, outputs included, receive the unqueued attribute. The two outputs
            // also get the ScheduleBlock resume behavior.
            VisibleIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
            Input.AddAttributes(new PortInputValuesUnqueuedAttribute());
            Output.AddAttributes(new PortInputValuesUnqueuedAttribute());
            IsVisibleOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            Output.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(resumeAfterPauseBehavior: ResumeAfterPauseBehavior.ScheduleBlock));
            IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(resumeAfterPauseBehavior: ResumeAfterPauseBehavior.ScheduleBlock));

            // Built last, after every attribute is attached to the same descriptor instances the
            // arrays hold.
            Type = new BlockType(
                identifier: "ApSliderBlock",
                displayName: "Fader",
                fetchAndPropagatePortValuesOnConnect: true,
                ports: ports,
                properties: properties,
                interchangableInputs: ins);
        }
    }
}
