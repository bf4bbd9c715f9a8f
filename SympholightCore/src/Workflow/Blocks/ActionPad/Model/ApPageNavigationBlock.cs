/*
 * Defines the page navigation block type: four event inputs for the first, previous, next and last
 * page, and a page identifier input. The static constructor creates the descriptors and collects
 * the event ports, an empty property array and the identifier input. It then builds the BlockType
 * exposed as Type.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.ActionPad.Model
{
    internal static class ApPageNavigationBlock
    {
        public static readonly IBlockType Type;

        public static readonly EventInPortDescriptor GoToFirstPage;
        public static readonly EventInPortDescriptor GoToPreviousPage;
        public static readonly EventInPortDescriptor GoToNextPage;
        public static readonly EventInPortDescriptor GoToLastPage;

        internal static readonly InterchangeableInputDescriptor PageId;

        static ApPageNavigationBlock()
        {
            GoToFirstPage = new EventInPortDescriptor(
                id: "FirstPage",
                name: "First Page");
            GoToPreviousPage = new EventInPortDescriptor(
                id: "PreviousPage",
                name: "Previous Page");
            GoToNextPage = new EventInPortDescriptor(
                id: "NextPage",
                name: "Next Page");
            GoToLastPage = new EventInPortDescriptor(
                id: "LastPage",
                name: "Last Page");

            // Unlike the label block's inputs, this one starts as a property. Its port accepts
            // only passive mode, and the property lists no data types, through an empty array.
            PageId = new InterchangeableInputDescriptor(
                portDescriptor: new StringPortDescriptor(
                    id: "PageId",
                    name: "Page Identifier",
                    direction: PortDirection.In,
                    modes: AllowedPortModes.Passive),
                blockProperty: new StringBlockPropertyDescriptor(
                    id: "PageId",
                    name: "Page Identifier",
                    defaultValue: String.Empty,
                    access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    description: "Set the page number of the specific device",
                    dataTypes: new IBlockDataType[0]),
                    type: InterchangeableInputType.Property);

            IPortDescriptor[] ports = new IPortDescriptor[]
            {
                GoToFirstPage,
                GoToPreviousPage,
                GoToNextPage,
                GoToLastPage,
            };

            // An empty array, not null as in ApLabelBlock, is passed as properties. The page
            // identifier is supplied only through the interchangeable input.
            BlockPropertyDescriptor[] properties = new BlockPropertyDescriptor[0];

            InterchangeableInputDescriptor[] ins = new InterchangeableInputDescriptor[]
            {
                PageId
            };

            // Only the identifier input gets the unqueued attribute; the four event ports get no
            // attributes.
            PageId.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // BlockType receives the identifier string "ApContentBlock" here, while the factory
            // pairs this type with ApContent.Class.
            Type = new BlockType(
                identifier: "ApContentBlock",
                displayName: "Page Navigation",
                fetchAndPropagatePortValuesOnConnect: true,
                ports: ports,
                properties: properties,
                interchangableInputs: ins);
        }
    }
}
