/*
 * Pairs an RDM identifier with an optional display name for GUI lists, and converts between the
 * two text forms. TryParse reads either a bare identifier or a 'Name (id)' string, and ToString
 * writes the same 'Name (id)' shape back. Equality and hashing look only at the identifier, so two
 * wrappers with different names still compare equal.
 */
using System;
using System.Text.RegularExpressions;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    /// <summary>
    /// This wrapper class can be used to display rdm device ids with a custom display name.
    /// </summary>
    public sealed class RdmDeviceIdWrapper : IEquatable<RdmDeviceIdWrapper>
    {
        #region public class fields

        /// <summary>
        /// Shared fallback that TryParse returns whenever parsing fails.
        /// </summary>
        public static readonly RdmDeviceIdWrapper Empty = new RdmDeviceIdWrapper(RdmIdentifier.Empty, "None");

        #endregion public class fields

        #region public properties

        /// <summary>
        /// The rdm device id
        /// </summary>
        public RdmIdentifier RdmIdentifier { get; }

        /// <summary>
        /// The name used for display in gui elements. Can default to the deviceId.
        /// </summary>
        public string DisplayName { get; set; }

        #endregion public properties

        #region public static methods


        /// <summary>
        /// Tries to parse the string to a <see cref="RdmIdentifier"/>.
        /// </summary>
        public static bool TryParse(string input, out RdmDeviceIdWrapper result)
        {
            // Every failing path leaves result as Empty rather than null.
            result = Empty;
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            // Right-to-left matching picks the rightmost hex:hex pair with an optional decimal
            // suffix, so an id that follows the name is found even if the name itself looks like
            // hex.
            var m = Regex.Match(input, @"([0-9A-Fa-f]+:[0-9A-Fa-f]+)(:[0-9]+)?", RegexOptions.RightToLeft);
            if (!m.Success)
            {
                return false;
            }

            if (!RdmIdentifier.TryParse(m.Value, out var rdmDevice))
            {
                return false;
            }

            string displayName = null;
            // For 'Dimmer (1A2B:0000000C:3)' the match is '1A2B:0000000C:3', found in parentheses
            // at index 7. Index - 1 drops the space before the bracket, so the name is 'Dimmer'.
            // An id at the start of the string, or one without parentheses, yields no name.
            var index = input.IndexOf("(" + m.Value + ")", StringComparison.InvariantCulture);
            if (index > 0)
            {
                displayName = input.Substring(0, index - 1).Trim();
            }

            result = new RdmDeviceIdWrapper(rdmDevice, displayName);
            return true;
        }

        #endregion public static methods

        #region constructors

        public RdmDeviceIdWrapper(RdmUniqueId id, ushort? subDeviceIndex = null, string displayName = null) : this(new RdmIdentifier(id, subDeviceIndex), displayName)
        {
        }

        public RdmDeviceIdWrapper(RdmIdentifier id, string displayName = null)
        {
            DisplayName = displayName;
            RdmIdentifier = id;
        }

        #endregion constructors

        #region equality comparison support

        public bool Equals(RdmDeviceIdWrapper other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // DisplayName is ignored, which keeps this consistent with GetHashCode below.
            return RdmIdentifier == other.RdmIdentifier;
        }

        public override int GetHashCode()
        {
            return RdmIdentifier.GetHashCode();
        }

        #endregion equality comparison support

        #region public overrides

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var otherWrapper = obj as RdmDeviceIdWrapper;
            if (otherWrapper != null)
            {
                return Equals(otherWrapper);
            }

            // A wrapper also equals a bare RdmIdentifier with the same value.
            if (obj is RdmIdentifier otherDevice)
            {
                return RdmIdentifier.Equals(otherDevice);
            }

            return false;
        }

        public override string ToString()
        {
            // Without a name, only the identifier text is shown.
            return string.IsNullOrEmpty(DisplayName) ? RdmIdentifier.ToString() : DisplayName + $" ({RdmIdentifier})";
        }

        #endregion public overrides
    }
}
