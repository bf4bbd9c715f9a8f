using System;
using System.Globalization;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Rdm
{
    /// <summary>
    /// The 48 bit unique id (UID) of an RDM responder or controller: a 16 bit manufacturer id
    /// followed by a 32 bit device id. The text form is "mmmm:dddddddd" in hexadecimal, e.g.
    /// "453A:00000001"; ordering follows the 48 bit value, as the discovery ranges do.
    /// </summary>
    [Serializable]
    public struct RdmUniqueId : IEquatable<RdmUniqueId>, IComparable<RdmUniqueId>, IComparable
    {
        #region STATIC AND CONST

        /// <summary>
        /// Device id that addresses every device of a manufacturer (and, with manufacturer id
        /// 0xFFFF, every device at all).
        /// </summary>
        public const uint BroadcastDeviceId = 0xFFFFFFFF;

        /// <summary>
        /// Manufacturer id of the all-devices broadcast.
        /// </summary>
        public const ushort BroadcastManufacturerId = 0xFFFF;

        /// <summary>
        /// The all-zero id; it names no device.
        /// </summary>
        public static readonly RdmUniqueId Empty = new RdmUniqueId(0, 0);

        /// <summary>
        /// FFFF:FFFFFFFF, addressed to all devices of all manufacturers.
        /// </summary>
        public static readonly RdmUniqueId Broadcast = new RdmUniqueId(BroadcastManufacturerId, BroadcastDeviceId);

        #endregion

        #region READ-ONLY FIELDS AND PROPERTIES

        public readonly ushort ManufacturerId;

        public readonly uint DeviceId;

        /// <summary>
        /// The id as one 48 bit number, manufacturer id in the upper 16 bits.
        /// </summary>
        public ulong Value => ((ulong)ManufacturerId << 32) | DeviceId;

        #endregion

        #region CONSTRUCTION AND INITIALZATION

        public RdmUniqueId(ushort manufacturerId, uint deviceId)
        {
            ManufacturerId = manufacturerId;
            DeviceId = deviceId;
        }

        /// <summary>
        /// The manufacturer broadcast id (manufacturerId:FFFFFFFF), addressed to every device of
        /// that manufacturer.
        /// </summary>
        public RdmUniqueId(ushort manufacturerId) : this(manufacturerId, BroadcastDeviceId)
        {
        }

        /// <summary>
        /// Builds the id from its 48 bit value; bits above the 48th are ignored.
        /// </summary>
        public RdmUniqueId(ulong value) : this((ushort)(value >> 32), (uint)value)
        {
        }

        /// <summary>
        /// Builds the id from the wire form, manufacturer id and device id most significant byte
        /// first.
        /// </summary>
        public RdmUniqueId(RdmRawUniqueId rawId)
        {
            byte[] manufacturer = rawId.ManufacturerID ?? new byte[2];
            byte[] device = rawId.DeviceID ?? new byte[4];
            ManufacturerId = (ushort)((manufacturer[0] << 8) | manufacturer[1]);
            DeviceId = ((uint)device[0] << 24) | ((uint)device[1] << 16) | ((uint)device[2] << 8) | device[3];
        }

        #endregion

        #region STANDARD AND OVERRIDEN OPERATORS

        public static bool operator ==(RdmUniqueId lhs, RdmUniqueId rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(RdmUniqueId lhs, RdmUniqueId rhs)
        {
            return !lhs.Equals(rhs);
        }

        public static bool operator <(RdmUniqueId lhs, RdmUniqueId rhs)
        {
            return lhs.Value < rhs.Value;
        }

        public static bool operator >(RdmUniqueId lhs, RdmUniqueId rhs)
        {
            return lhs.Value > rhs.Value;
        }

        public static bool operator <=(RdmUniqueId lhs, RdmUniqueId rhs)
        {
            return lhs.Value <= rhs.Value;
        }

        public static bool operator >=(RdmUniqueId lhs, RdmUniqueId rhs)
        {
            return lhs.Value >= rhs.Value;
        }

        public bool Equals(RdmUniqueId other)
        {
            return ManufacturerId == other.ManufacturerId && DeviceId == other.DeviceId;
        }

        public override bool Equals(object obj)
        {
            return obj is RdmUniqueId && Equals((RdmUniqueId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (ManufacturerId * 397) ^ (int)DeviceId;
            }
        }

        public int CompareTo(RdmUniqueId other)
        {
            return Value.CompareTo(other.Value);
        }

        int IComparable.CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (!(obj is RdmUniqueId)) throw new ArgumentException("Object must be of type RdmUniqueId.", nameof(obj));
            return CompareTo((RdmUniqueId)obj);
        }

        #endregion

        #region OVERRIDEN AND VIRTUAL MEMBERS AND PROPERTIES

        /// <summary>
        /// Returns "mmmm:dddddddd", both parts in upper case hexadecimal with leading zeros.
        /// </summary>
        public override string ToString()
        {
            return ManufacturerId.ToString("X4", CultureInfo.InvariantCulture) + ":" + DeviceId.ToString("X8", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads "mmmm:dddddddd" (hexadecimal, any case, leading zeros optional). On failure result
        /// is Empty and false is returned.
        /// </summary>
        public static bool TryParse(string input, out RdmUniqueId result)
        {
            result = Empty;
            if (string.IsNullOrWhiteSpace(input)) return false;

            var split = input.Trim().Split(':');
            if (split.Length != 2) return false;

            ushort manufacturerId;
            uint deviceId;
            if (!ushort.TryParse(split[0], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out manufacturerId)
                || !uint.TryParse(split[1], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out deviceId))
                return false;

            result = new RdmUniqueId(manufacturerId, deviceId);
            return true;
        }

        /// <summary>
        /// Like TryParse, but throws for null or empty input and for text not in the
        /// "mmmm:dddddddd" form.
        /// </summary>
        public static RdmUniqueId Parse(string input)
        {
            if (string.IsNullOrEmpty(input)) throw new ArgumentNullException(nameof(input));

            RdmUniqueId result;
            if (!TryParse(input, out result)) throw new FormatException("'" + input + "' is not an RDM unique id of the form mmmm:dddddddd.");
            return result;
        }

        #endregion
    }
}
