using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using A;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Rdm
{
    /// <summary>
    /// <para>
    /// Defines the unique RDM identifier, which inherently defines also the hash-key in the device repository.
    /// This is the baseline identifier of all RDM devices.
    /// </para>
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Naming is chosen to be compatible with terms in RDM-standard")]
    public struct RdmIdentifier : IEquatable<RdmIdentifier>
    {
        #region STATIC AND CONST

        public static ushort TorverexManufacturerId;

        /// <summary>
        /// Empty has the empty unique id, so IsValid is false for it. TryParse returns it on every
        /// failure.
        /// </summary>
        public static readonly RdmIdentifier Empty = new RdmIdentifier(RdmUniqueId.Empty, 0);
        
        #endregion

        #region READ-ONLY FIELDS AND PROPERTIES
        
        public readonly RdmUniqueId RdmUniqueId;

        public readonly ushort SubDeviceIndex;
        
        /// <summary>
        /// Defines if the device identifier represents a root device.
        /// </summary>
        public bool IsRootDevice => SubDeviceIndex == 0;

        /// <summary>
        /// Defines if the device identifier represents a sub-device.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is sub device; otherwise, <c>false</c>.
        /// </value>
        public bool IsSubDevice => SubDeviceIndex > 0;

        /// <summary>
        /// Defines whether the identifier is valid.
        /// </summary>
        public bool IsValid => RdmUniqueId != RdmUniqueId.Empty;

        #endregion

        #region STANDARD AND OVERRIDEN OPERATORS

        /// <summary>
        /// Equality compares both the unique id and the sub-device index.
        /// </summary>
        public static bool operator !=(RdmIdentifier lhs, RdmIdentifier rhs)
        {
            return !lhs.Equals(rhs);
        }

        public static bool operator ==(RdmIdentifier lhs, RdmIdentifier rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Ordering holds only when both parts compare the same way. For example, with id A &lt; B,
        /// (A,2) and (B,1) are neither &lt; nor &gt; each other, so these operators do not give a
        /// total order.
        /// </summary>
        public static bool operator >(RdmIdentifier lhs, RdmIdentifier rhs)
        {
            return lhs.RdmUniqueId > rhs.RdmUniqueId && lhs.SubDeviceIndex > rhs.SubDeviceIndex;
        }

        public static bool operator <(RdmIdentifier lhs, RdmIdentifier rhs)
        {
            return lhs.RdmUniqueId < rhs.RdmUniqueId && lhs.SubDeviceIndex < rhs.SubDeviceIndex;
        }

        public static bool operator >=(RdmIdentifier lhs, RdmIdentifier rhs)
        {
            return lhs.RdmUniqueId >= rhs.RdmUniqueId && lhs.SubDeviceIndex >= rhs.SubDeviceIndex;
        }

        public static bool operator <=(RdmIdentifier lhs, RdmIdentifier rhs)
        {
            return lhs.RdmUniqueId <= rhs.RdmUniqueId && lhs.SubDeviceIndex <= rhs.SubDeviceIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is RdmIdentifier && Equals((RdmIdentifier) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines both fields that Equals compares, so equal identifiers hash alike.
                // unchecked lets the multiply wrap silently.
                return (RdmUniqueId.GetHashCode()*397) ^ SubDeviceIndex.GetHashCode();
            }
        }

        public bool Equals(RdmIdentifier other)
        {
            return RdmUniqueId == other.RdmUniqueId && SubDeviceIndex == other.SubDeviceIndex;
        }

        #endregion

        #region CONSTRUCTION AND INITIALZATION

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmIdentifier"/> struct.
        /// </summary>
        /// <param name="id">The device id.</param>
        /// <param name="subDeviceIndex">The sub-device index.</param>
        public RdmIdentifier(RdmUniqueId id, ushort? subDeviceIndex = null)
        {
            RdmUniqueId = id;
            // A missing sub-device index means the root device, index 0.
            SubDeviceIndex = subDeviceIndex ?? 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmIdentifier"/> struct.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer id.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="subDeviceIndex">The sub-device index.</param>
        public RdmIdentifier(ushort manufacturerId, uint deviceId, ushort? subDeviceIndex = null) : this(new RdmUniqueId(manufacturerId, deviceId), subDeviceIndex)
        {
        }

        #endregion

        #region OVERRIDEN AND VIRTUAL MEMBERS AND PROPERTIES

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return IsSubDevice
                ? string.Format(KAE.H(12367), RdmUniqueId, SubDeviceIndex)
                : string.Format(KAE.H(12360), RdmUniqueId);
        }

        /// <summary>
        /// True for any sub-device sharing the unique id. The given identifier's own sub-device
        /// index is not checked.
        /// </summary>
        public bool IsChildOf(RdmIdentifier identifier)
        {
            return identifier.RdmUniqueId == this.RdmUniqueId && this.IsSubDevice;
        }

        public static bool TryParse(string input, out RdmIdentifier result)
        {
            // result stays Empty on every false return.
            result = RdmIdentifier.Empty;
            if (string.IsNullOrEmpty(input)) return false;

            // Splits on ':' and drops empty parts, so "a::b" counts as two parts. The first two
            // parts are rejoined into the unique id text.
            var split = input.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 2 || split.Length > 3) return false;

            RdmUniqueId id;
            if (!RdmUniqueId.TryParse(split[0] + KAE.H(12382) + split[1], out id)) return false;

            if (split.Length == 3)
            {
                ushort subDeviceIndex;
                // Index is read as decimal in the current culture. The accepted values are 0 to
                // 512 and 65535.
                if (!ushort.TryParse(split[2], out subDeviceIndex) || (subDeviceIndex > 512 && subDeviceIndex != ushort.MaxValue)) return false;
                result = new RdmIdentifier(id, subDeviceIndex);
            }
            else
                result = new RdmIdentifier(id);

            return true;
        }

        public static RdmIdentifier Parse(string input)
        {
            // Null or empty input throws, while TryParse returns false for the same input.
            if(string.IsNullOrEmpty(input)) throw new ArgumentNullException(KAE.H(5001), KAE.H(6305));

            var split = input.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 2 || split.Length > 3) throw new ArgumentException(KAE.H(6360));

            var id = RdmUniqueId.Parse(split[0] + KAE.H(12382) + split[1]);

            if(split.Length == 3)
            {
                // Here the index is read as hexadecimal with the invariant culture, so "200" gives
                // 512. Anything above 512 throws, including 0xFFFF.
                var subDeviceIndex = ushort.Parse(split[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (subDeviceIndex > 512) throw new ArgumentOutOfRangeException(KAE.H(12385), KAE.H(12414));
                return new RdmIdentifier(id, subDeviceIndex);
            }
            return new RdmIdentifier(id);
        }
        #endregion
    }
}
