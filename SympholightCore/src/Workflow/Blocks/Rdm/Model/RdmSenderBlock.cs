/*
 * Declares the Send RDM block: its block type plus the property and port descriptors that the
 * workflow model uses to read and show its settings. All members are static. Field initializers
 * run in textual order before the static constructor body. The constructor then assembles Type
 * from the Command input port and the target and destination UID properties. The controller and
 * port descriptors are declared here but are not in that property list.
 */
using System;

using Torverex.Base.Data;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

using SympholightCore.Workflow.Blocks.Rdm.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    internal static class RdmSenderBlock
    {
        private const string TargetConfigurationCategory = "Target Configuration ";

        public const string RunPortDisplayName = "Send";

        public static readonly IBlockType Type;

        /// <summary>
        /// Guid.Empty paired with "&lt;not set&gt;" is the default value of the Controller
        /// property, meaning no controller has been chosen yet.
        /// </summary>
        public static readonly GuidDescriptionPair EmptyGuidPair = new(Guid.Empty, "<not set>");

        /// <summary>
        /// Must stay above PropertyDestinationUid, because static initializers run top to bottom
        /// and that descriptor calls ToString on this wrapper for its default. If this field were
        /// moved below it, the wrapper would still be null at that point, and the type initializer
        /// would throw.
        /// </summary>
        public static readonly RdmDeviceIdWrapper BroadcastIdWrapper = new(RdmUniqueId.Broadcast, null, "Broadcast");

        public static readonly EnumBlockPropertyDescriptor<RdmSenderBlockTarget> PropertyTargetOfBlock = new(
            nameof(PropertyTargetOfBlock), "Block Target", RdmSenderBlockTarget.AllControllers,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Select the target type of the sender block.",
            TargetConfigurationCategory);

        /// <summary>
        /// Its default is the broadcast wrapper's text, so a new block starts with the broadcast
        /// UID until a specific device UID is entered.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor PropertyDestinationUid = new(nameof(PropertyDestinationUid),
            "Destination UID",
            BroadcastIdWrapper.ToString(),
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "The identifier of the device to be handled. Please use format ManufacturerId:DeviceId:SubDeviceIndex e.g.: 45a3:1234567:1 or 45a3:1234567:65535 to perform SUB_DEVICE_ALL_CALL.",
            TargetConfigurationCategory);

        public static readonly GuidDescriptionPairBlockPropertyDescriptor PropertyIdentifierOfController = new(nameof(PropertyIdentifierOfController),
            "Controller",
            EmptyGuidPair,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "The RDM controller to be used for sending of RDM requests.",
            TargetConfigurationCategory);

        /// <summary>
        /// Has no default value (null), unlike the controller property, which starts at
        /// EmptyGuidPair.
        /// </summary>
        public static readonly IndexDescriptionPairBlockPropertyDescriptor PropertyIdentifierOfPort = new(nameof(PropertyIdentifierOfPort),
            "Port",
            null,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "The RDM controller port to be used for sending of RDM requests.",
            TargetConfigurationCategory);

        public static readonly ObjectPortDescriptor Command = new(nameof(Command),
            "RDM Command",
            PortDirection.In, AllowedPortModes.Passive,
            null, 1, 1);

        static RdmSenderBlock()
        {
            // Runs after every field initializer above, so each descriptor referenced here is
            // already built when Type is created.
            Type = new EventTriggeredBlockType(nameof(RdmSenderBlock),
                "Send RDM",
                true,
                new IPortDescriptor[]
                {
                    Command,
                },
                new BlockPropertyDescriptor[]
                {
                    PropertyTargetOfBlock,
                    PropertyDestinationUid,
                });
        }
    }
}
