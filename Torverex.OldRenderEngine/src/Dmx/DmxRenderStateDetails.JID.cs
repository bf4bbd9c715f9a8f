/*
 * Holds one channel's placement in a DMX universe as three immutable integers, ordered by base
 * address, then channel, then channel offset. The equality operators compare the same three
 * fields, and both Equals overloads delegate to ==, so sorting and matching agree on which
 * mappings are the same.
 */
using System;

namespace Torverex.OldRenderEngine.Dmx
{
    /// <summary>
    /// One channel-to-DMX mapping. Ordering uses base address, then channel, and ignores
    /// ChannelOffset.
    /// </summary>
    internal sealed class JID : IComparable<JID>
    {
        private readonly int _channel;
        private readonly int _baseAddress;
        private readonly int _channelOffset;

        /// <summary>
        /// Values are stored as given, with no range check, and are never changed afterwards.
        /// </summary>
        public JID(int channel, int baseAddress, int channelOffset)
        {
            _channel = channel;
            _baseAddress = baseAddress;
            _channelOffset = channelOffset;
        }

        public int Channel
        {
            get { return _channel; }
        }
        public int BaseAddress
        {
            get { return _baseAddress; }
        }
        public int ChannelOffset
        {
            get { return _channelOffset; }
        }

        /// <summary>
        /// Returns zero only when all three fields match, which agrees with ==. For example, base
        /// 10 channel 3 against base 10 channel 5 gives -2, so the first sorts earlier. A null
        /// other throws NullReferenceException when its BaseAddress is read.
        /// </summary>
        public int CompareTo(JID other)
        {
            // Plain subtraction works because DMX addresses and channel numbers are small enough
            // not to overflow.
            int baseAddressComparison = BaseAddress - other.BaseAddress;
            if (baseAddressComparison != 0)
                return baseAddressComparison;

            int channelComparison = Channel - other.Channel;
            if (channelComparison != 0)
                return channelComparison;

            return ChannelOffset - other.ChannelOffset;
        }

        /// <summary>
        /// Two nulls are equal and null against non-null is unequal, so fields are read only when
        /// both sides exist.
        /// </summary>
        public static bool operator ==(JID lhs, JID rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
                return true;
            if (ReferenceEquals(lhs, null))
                return false;
            if (ReferenceEquals(rhs, null))
                return false;
            // Equality compares the same fields as the ordering.
            return lhs.Channel == rhs.Channel && lhs.BaseAddress == rhs.BaseAddress && lhs.ChannelOffset==rhs.ChannelOffset;
        }

        /// <summary>
        /// Written as the exact field-by-field negation of ==.
        /// </summary>
        public static bool operator !=(JID lhs, JID rhs)
        {
            if (ReferenceEquals(lhs, null) && ReferenceEquals(rhs, null))
                return false;
            if (ReferenceEquals(lhs, null))
                return true;
            if (ReferenceEquals(rhs, null))
                return true;
            return lhs.Channel != rhs.Channel || lhs.BaseAddress != rhs.BaseAddress || lhs.ChannelOffset!=rhs.ChannelOffset;
        }

        public override bool Equals(object obj)
        {
            var other = obj as JID;
            if ((this != null) && (other != null))
                return this == other;
            // Reached when obj is null or not a JID, and both cases give false.
            return ReferenceEquals(this, obj);
        }

        public bool Equals(JID other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            // Uses only Channel and BaseAddress, so mappings that differ only in ChannelOffset
            // share a hash but still differ under Equals.
            return (Channel << 11) & BaseAddress;
        }
    }
}
