/*
 * Static model of the UDP sender block: a passive string input holding the packet text, an event
 * output signalling a send, and four UDP settings. Type is built last from these fields plus the
 * deactivatable block's enable ports. The two port properties get value ranges as they are placed
 * into it.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Net;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// A block that sends any UDP triggers to a server.
    /// </summary>
    static class UdpSenderBlock
    {
        #region Ports

        /// <summary>
        /// Accepts passive connections only and has no category.
        /// </summary>
        public static readonly StringPortDescriptor PortPacket = new ("Packet", "Packet Content", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);

        public static readonly EventOutPortDescriptor PortPacketSent = new ("PacketSent", "Packet Sent", null);

        #endregion

        #region Properties

        public static readonly EnumBlockPropertyDescriptor<Torverex.Contracts.Internal.Data.StringEncoding> PropertyContentEncoding = new("ContentEncoding", "Encoding", Torverex.Contracts.Internal.Data.StringEncoding.ASCII, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The encoding how to interpret the packet content.", "UDP Settings");
        /// <summary>
        /// Defaults to the loopback address text, 127.0.0.1.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor PropertyIpAddress = new("IpAddress", "IP Address", IPAddress.Loopback.ToString(), WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The IP Address to send to.", "UDP Settings");
        public static readonly Int64BlockPropertyDescriptor PropertyPort = new("Port", "Port", 1337, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The port to send to.", "UDP Settings");
        /// <summary>
        /// -1 is a sentinel for no fixed local port; the range set in Type admits it alongside 0 to
        /// 65535.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertySenderPort = new("SenderPort", "Sender Port", -1, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "If not -1, bind to that port to ensure that the peer receives the packet from that port. If -1, a random port is chosen.", "UDP Settings");

        #endregion

        #region Block

        /// <summary>
        /// Must stay after the descriptor fields, since static initializers run in textual order
        /// and an earlier position would hand null descriptors to the block type. The array stores
        /// what AddAttributes returns, so the port is limited to 0 to 65535 and the sender port to
        /// -1 to 65535.
        /// </summary>
        public static readonly IBlockType Type = new BlockType(
            "UdpSender",
            "Send UDP",
            false,
            new IPortDescriptor[]
            {
                DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled,
                PortPacket, PortPacketSent,
            },
            new BlockPropertyDescriptor[]
            {
                PropertyContentEncoding,
                PropertyIpAddress, PropertyPort
                 .AddAttributes(new BlockPropertyValueRangeAttribute(0L, 65535L)),
                 PropertySenderPort.
                 AddAttributes(new BlockPropertyValueRangeAttribute(-1L, 65535L)),
            },
            null);

        #endregion
    }
}
