/*
 * Describes the password input block. It has a secure-string property holding the password to set,
 * Clear and Get event inputs, a visibility input, and outputs for text, visibility, a match flag
 * and Match and Not Match events. The static constructor builds each descriptor, groups them into
 * the ports, properties and interchangeable inputs arrays, attaches attributes, and builds the
 * BlockType in Type last. Nothing here compares or hashes values; it only declares the block's
 * shape.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal static class ApPasswordTextBlock
    {
        public static readonly IBlockType Type;
        public static readonly StringPortDescriptor TextOut;
        public static readonly SecureStringBlockPropertyDescriptor PropertySetPassword;

        public static EventInPortDescriptor Clear;
        public static EventInPortDescriptor Get;

        public static readonly InterchangeableInputDescriptor VisibleIn;
        public static readonly BoolPortDescriptor IsVisibleOut;
        public static readonly BoolPortDescriptor IsMatchOut;
        public static EventOutPortDescriptor MatchTrigger;
        public static EventOutPortDescriptor NotMatchTrigger;

        static ApPasswordTextBlock()
        {
            // The display name says SHA256, but this class only declares the string output and
            // computes nothing.
            TextOut = new StringPortDescriptor(
                id: "TextOut",
                name: "SHA256 Text Out",
                direction: PortDirection.Out,
                modes: AllowedPortModes.Both);

            // The default is null, so a block has no password until one is set. Its access level
            // is DesignTimeRuntimeReadable, the same as the visibility property.
            PropertySetPassword = new SecureStringBlockPropertyDescriptor(
                id: "SetPassword",
                name: "Set Password",
                defaultValue: null,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: String.Empty);

            Clear = new EventInPortDescriptor(id: "Clear", name: "Clear");
            Get = new EventInPortDescriptor(id: "Get", name: "Get");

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

            IsMatchOut = new BoolPortDescriptor(
                            id: "IsMatchOut",
                            name: "Is Match",
                            direction: PortDirection.Out,
                            modes: AllowedPortModes.Both);

            MatchTrigger = new EventOutPortDescriptor(id: "Match", name: "Match");
            NotMatchTrigger = new EventOutPortDescriptor(id: "NotMatch", name: "Not Match");

            // Event inputs and all outputs share one array. The password reaches the type through
            // properties, and the visibility input reaches it through ins.
            IPortDescriptor[] ports = new IPortDescriptor[]
                {
                    Clear,
                    Get,
                    TextOut,
                    IsVisibleOut,
                    IsMatchOut,
                    MatchTrigger,
                    NotMatchTrigger
                };

            BlockPropertyDescriptor[] properties = new BlockPropertyDescriptor[]
            {
                PropertySetPassword
            };

            InterchangeableInputDescriptor[] ins = new InterchangeableInputDescriptor[]
            {
                VisibleIn
            };

            // The unqueued attribute goes on the three inputs: Clear, Get and the visibility port.
            // The resume behavior goes on the three value outputs. The Match and Not Match events
            // get neither.
            Clear.AddAttributes(new PortInputValuesUnqueuedAttribute());
            Get.AddAttributes(new PortInputValuesUnqueuedAttribute());
            VisibleIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

            TextOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(resumeAfterPauseBehavior: ResumeAfterPauseBehavior.ScheduleBlock));
            IsVisibleOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(resumeAfterPauseBehavior: ResumeAfterPauseBehavior.ScheduleBlock));
            IsMatchOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(resumeAfterPauseBehavior: ResumeAfterPauseBehavior.ScheduleBlock));

            // Built last, so every descriptor already carries its attributes. The arrays hold the
            // same instances that were just changed.
            Type = new BlockType(
                identifier: "ApPasswordTextBlock",
                displayName: "Password Input",
                fetchAndPropagatePortValuesOnConnect: true,
                ports: ports,
                properties: properties,
                interchangableInputs: ins
                );
        }
    }
}
