using System;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Base of the messages between Sympholight instances (layer 1
    /// <see cref="MessageLayer1ENet.Sympholight"/>). They are addressed by instance id rather
    /// than by network address: every message carries the id of the sending instance and the id
    /// of the instance it is meant for.
    /// </summary>
    public abstract class ENetSympholight : ENet2Message
    {
        public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Sympholight;
        public MessageLayer2Sympholight MessageLayer2;

        /// <summary>
        /// Id of the sending instance.
        /// </summary>
        public Guid SenderInstanceId;

        /// <summary>
        /// Id of the instance the message is meant for.
        /// </summary>
        public Guid TargetInstanceId;

        protected ENetSympholight(MessageLayer2Sympholight messageLayer2)
        {
            MessageLayer2 = messageLayer2;
        }

        /// <summary>
        /// True when the datagram carries more bytes than this message's fields take, i.e. it
        /// holds the longer variant that shares this message's layer values.
        /// </summary>
        protected bool HoldsLongerVariant(byte[] messageBuffer, int validDataSize)
        {
            bool hasPacketType = validDataSize >= 4 && BitConverter.ToUInt32(messageBuffer, 0) == PacketType;
            return validDataSize + (hasPacketType ? 0 : 4) > ToByteArray().Length;
        }
    }
}
