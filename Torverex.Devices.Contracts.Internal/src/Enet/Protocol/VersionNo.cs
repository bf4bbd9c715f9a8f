using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Version number as ENet devices report it: Major and Minor of one byte each and a 16 bit
    /// Build, laid out in that order. The text form is "Major.Minor.Build"; versions order by
    /// Major, then Minor, then Build.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VersionNo : IVersionNo, IEquatable<VersionNo>, IComparable<VersionNo>
    {
        /// <summary>
        /// Version 0.0.0, used where no version is known.
        /// </summary>
        public static readonly VersionNo Empty = new VersionNo(0, 0, 0);

        private byte m_major;
        private byte m_minor;
        private ushort m_build;

        public VersionNo(byte major, byte minor, ushort build)
        {
            m_major = major;
            m_minor = minor;
            m_build = build;
        }

        public byte Major
        {
            get { return m_major; }
        }

        public byte Minor
        {
            get { return m_minor; }
        }

        public ushort Build
        {
            get { return m_build; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Build);
        }

        /// <summary>
        /// Orders by Major, Minor, then Build; every version follows null.
        /// </summary>
        public int CompareTo(IVersionNo other)
        {
            if (other == null) return 1;
            int result = Major.CompareTo(other.Major);
            if (result == 0) result = Minor.CompareTo(other.Minor);
            if (result == 0) result = Build.CompareTo(other.Build);
            return result;
        }

        public int CompareTo(VersionNo other)
        {
            return CompareTo((IVersionNo)other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IVersionNo);
        }

        public bool Equals(IVersionNo other)
        {
            return other != null && Major == other.Major && Minor == other.Minor && Build == other.Build;
        }

        public bool Equals(VersionNo other)
        {
            return Major == other.Major && Minor == other.Minor && Build == other.Build;
        }

        public override int GetHashCode()
        {
            return (Major << 24) | (Minor << 16) | Build;
        }

        public static bool operator ==(VersionNo lhs, VersionNo rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(VersionNo lhs, VersionNo rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// Reads "Major.Minor.Build" (a missing Build counts as 0). On failure result is Empty and
        /// false is returned.
        /// </summary>
        public static bool TryParse(string input, out VersionNo result)
        {
            result = Empty;
            if (string.IsNullOrWhiteSpace(input)) return false;

            var split = input.Trim().Split('.');
            if (split.Length < 2 || split.Length > 3) return false;

            byte major, minor;
            ushort build = 0;
            if (!byte.TryParse(split[0], NumberStyles.None, CultureInfo.InvariantCulture, out major)
                || !byte.TryParse(split[1], NumberStyles.None, CultureInfo.InvariantCulture, out minor)
                || (split.Length == 3 && !ushort.TryParse(split[2], NumberStyles.None, CultureInfo.InvariantCulture, out build)))
                return false;

            result = new VersionNo(major, minor, build);
            return true;
        }
    }
}
