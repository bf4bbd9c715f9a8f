using System;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Base of the ECube message family (layer 1 <see cref="MessageLayer1ENet.Ecube"/>). Every
    /// ECube message carries the secure session header: the id of the sending device, the
    /// sequence number and the session key computed from both ends' secrets. The header follows
    /// the three layer selectors on the wire, so it is declared by <see cref="ENetECube{T}"/>
    /// behind the sub-family's third layer; derive the messages from that class.
    /// </summary>
    public abstract class ENetECube : ENet2Message
    {
        public MessageLayer1ENet MessageLayer1 = MessageLayer1ENet.Ecube;
        public MessageLayer2ECube MessageLayer2;

        /// <summary>
        /// Gets or sets the session key that secures the message.
        /// </summary>
        public abstract uint SessionKey { get; set; }

        /// <summary>
        /// Gets or sets the id of the sending device.
        /// </summary>
        public abstract uint DeviceIdSender { get; set; }

        /// <summary>
        /// Gets or sets the sequence number of the message within the session.
        /// </summary>
        public abstract uint SequenceNumber { get; set; }
    }

    /// <summary>
    /// Base of the ECube sub-families: the third layer selector of the sub-family's
    /// MessageLayer3ECube* type followed by the session header (session key, sender id, sequence
    /// number). A message class sets its layer values in its field initializers or constructor.
    /// </summary>
    /// <typeparam name="TMessageLayer3">The third-layer enum of the sub-family.</typeparam>
    public abstract class ENetECube<TMessageLayer3> : ENetECube
        where TMessageLayer3 : struct, Enum
    {
        public TMessageLayer3 MessageLayer3;

        private uint _sessionKey;
        private uint _deviceIdSender;
        private uint _sequenceNumber;

        protected ENetECube(MessageLayer2ECube messageLayer2, TMessageLayer3 messageLayer3)
        {
            MessageLayer2 = messageLayer2;
            MessageLayer3 = messageLayer3;
        }

        public override uint SessionKey
        {
            get => _sessionKey;
            set => _sessionKey = value;
        }

        public override uint DeviceIdSender
        {
            get => _deviceIdSender;
            set => _deviceIdSender = value;
        }

        public override uint SequenceNumber
        {
            get => _sequenceNumber;
            set => _sequenceNumber = value;
        }
    }
}
