using System;
using System.Net;
using Torverex.Contracts.Internal.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Receives packets over UDP.
    /// </summary>
    internal static class UdpReceiverBlock
    {
        /// <summary>
        /// Type of the UDP receiver.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Contains the message.
        /// </summary>
        public static readonly StringPortDescriptor PortPacket = new StringPortDescriptor
            (
            "Packet", "Packet Content", PortDirection.Out, AllowedPortModes.Active, null
            );

        /// <summary>
        /// Contains the sender IP address.
        /// </summary>
        public static readonly StringPortDescriptor PortSenderIpAddress = new StringPortDescriptor
            (
            "SenderIpAddress", "Sender IP", PortDirection.Out, AllowedPortModes.Active, null
            );

        /// <summary>
        /// Contains the sender port.
        /// </summary>
        public static readonly Int64PortDescriptor PortSenderPort = new Int64PortDescriptor
            (
            "SenderPort", "Sender Port", PortDirection.Out, AllowedPortModes.Active, null
            );

        /// <summary>
        /// Gets fired once a packet has been received.
        /// </summary>
        public static readonly EventOutPortDescriptor PortPacketReceived = new EventOutPortDescriptor
            (
            "PacketReceived", "Packet Received", null
            );

        /// <summary>
        /// property: filter string
        /// </summary>
        public static readonly StringBlockPropertyDescriptor PropertyFilterString = new StringBlockPropertyDescriptor
            (
            "FilterString", "Filter", null, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "If not empty, only receive packets containing this value.", "Packet Filter"
            );

        /// <summary>
        /// property: content encoding
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<StringEncoding> PropertyContentEncoding = new EnumBlockPropertyDescriptor<StringEncoding>
            (
            "ContentEncoding", "Encoding", StringEncoding.UTF8, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The encoding how to interpret the packet content.", "UDP Settings"
            );

        /// <summary>
        /// property: IP address to bind to
        /// </summary>
        public static readonly StringBlockPropertyDescriptor PropertyIpAddress = new StringBlockPropertyDescriptor
            (
            "IpAddress", "IP Address", IPAddress.Any.ToString(), WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The IP Address to bind to.", "UDP Settings"
            );

        /// <summary>
        /// property: port to bind to
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertyListenPort = new Int64BlockPropertyDescriptor
            (
            "ListenPort", "Port", 1337, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The port to bind to.", "UDP Settings"
            );


        /// <summary>
        /// Runs once, before the first access to any static member, so the range attribute is added
        /// to PropertyListenPort exactly once.
        /// </summary>
        static UdpReceiverBlock()
        {
            // Unlike the time trigger block, this block lists both DeactivatableBlock.Enable and
            // DeactivatableBlock.IsEnabled.
            var portDescriptors = new IPortDescriptor[]
				{
                    DeactivatableBlock.Enable,
                    DeactivatableBlock.IsEnabled,
					PortPacket,
					PortSenderIpAddress,
					PortSenderPort,
					PortPacketReceived,
				};

            // AddAttributes is called inline, so the array holds whatever it returns. The range 0
            // to 65535 covers every 16-bit UDP port number, and the default 1337 lies inside it.
            var propertyDescriptors = new BlockPropertyDescriptor[]
				{
					PropertyFilterString,
                    PropertyContentEncoding,
                    PropertyIpAddress,
                    PropertyListenPort.AddAttributes(new BlockPropertyValueRangeAttribute(0L, 65535L)),
				};

            // Type is assigned last, after the range attribute is attached, so the block type is
            // built from fully configured descriptors.
            Type = new BlockType("UdpReceiver", "Receive UDP", false, portDescriptors, propertyDescriptors);
        }
    }
}
