/*
 * Pairs an RDM parameter id with a display name and an optional index, where -1 means no index.
 * Equality and hashing cover all three values. ToString writes the text form "name
 * (0xHHHH:index)", or "name (0xHHHH)" without an index, and TryParse reads that form back. Both
 * methods pass the numeric id through ByteOrderExtension.ReverseBytes, so the hex digits in the
 * text are not the raw enum value.
 */
using System;
using System.Text.RegularExpressions;
using Torverex.Base.Utils;
using Torverex.Devices.Rdm.Enum;

namespace SympholightCore.Workflow.Blocks.Rdm.Model {
    internal sealed class RdmParameterIdWrapper : IEquatable<RdmParameterIdWrapper> {
        /// <summary>
        /// Zero id, empty name and index -1; TryParse hands this back whenever it fails.
        /// </summary>
        internal static readonly RdmParameterIdWrapper Empty = new RdmParameterIdWrapper(default(RdmParameterId), string.Empty);

        internal RdmParameterIdWrapper(RdmParameterId id, string displayName = null, short index = -1) {
            RdmParameterId = id;
            DisplayName = displayName;
            Index = index;
        }

        internal RdmParameterId RdmParameterId { get; }

        internal string DisplayName { get; set; }

        internal short Index { get; set; }

        /// <summary>
        /// A bare RdmParameterId also counts as equal when its id matches, with name and index
        /// ignored.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }

            var rdmParameterId = obj as RdmParameterIdWrapper;

            if (rdmParameterId != null) {
                return Equals(rdmParameterId);
            }

            if (obj is RdmParameterId) {
                return RdmParameterId.Equals((RdmParameterId) obj);
            }

            return false;
        }

        public override int GetHashCode() {
            // Combines the id times 397 with the name hash and the index, so equal wrappers give
            // equal hashes.
            return ((int) RdmParameterId * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0) ^ Index;
        }

        public static bool operator ==(RdmParameterIdWrapper left, RdmParameterIdWrapper right) { return Equals(left, right); }

        public static bool operator !=(RdmParameterIdWrapper left, RdmParameterIdWrapper right) { return !Equals(left, right); }

        public bool Equals(RdmParameterIdWrapper other) {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            // The id, the name (compared by exact ordinal match) and the index must all match.
            return RdmParameterId == other.RdmParameterId && string.Equals(DisplayName, other.DisplayName) && other.Index == Index;
        }

        public override string ToString() {
            var id = (ushort) RdmParameterId;
            // An index of 3 gives the suffix ":3"; any negative index leaves the suffix out.
            var idx = Index >= 0 ? string.Format(":{0}", Index) : string.Empty;
            return string.Format("{0} (0x{1:X4}{2})", DisplayName, ByteOrderExtension.ReverseBytes(id), idx);
        }

        public static bool TryParse(string input, out RdmParameterIdWrapper result) {
            result = Empty;
            short idx = -1;
            var hexId = string.Empty;

            if (string.IsNullOrEmpty(input)) { return false; }

            // This pattern gives both the hex id and the index. If the index does not fit a short,
            // for example 40000, parsing fails.
            var idExp = new Regex(@"0x[0-9A-Fa-f]{1,4}:[0-9]+");
            var exp = idExp.Match(input);

            if (exp.Success) {
                var start = exp.Value.IndexOf('x') + 1;
                var end = exp.Value.IndexOf(':');
                var len = end - start;
                hexId = exp.Value.Substring(start, len);
                var idxStr = exp.Value.Substring(exp.Value.IndexOf(':') + 1);
                if (!short.TryParse(idxStr, out idx)) { return false; }
            }

            // Used for a bare id with no index. It also matches when the first pattern did, and
            // its match later marks where the name ends.
            var idWithoutIdxExp = new Regex(@"0x[0-9A-Fa-f]{1,4}");
            var idWithoutIdx = idWithoutIdxExp.Match(input);

            if (idWithoutIdx.Success && hexId == string.Empty) { hexId = idWithoutIdx.Value.Substring(idWithoutIdx.Value.IndexOf('x') + 1); }

            if (hexId == string.Empty) { return false; }

            // At most four hex digits, so the value always fits a ushort.
            var id = ushort.Parse(hexId, System.Globalization.NumberStyles.HexNumber);

            ushort shortId;
            if (!ushort.TryParse(id.ToString(), out shortId)) { return false; }
            RdmParameterId newId;
            // Applies the same byte conversion as ToString before the enum lookup.
            if (!Enum.TryParse(ByteOrderExtension.ReverseBytes(shortId).ToString(), out newId)) { return false; }

            var name = string.Empty;
            var indexOfId = input.IndexOf(idWithoutIdx.Value ?? "", StringComparison.InvariantCulture);
            // In "Dim (0x0020:1)" this drops the "(" just before "0x" and trims, which leaves
            // "Dim".
            if (indexOfId > 0) { name = input.Substring(0, indexOfId - 1).Trim(); }
            if (name == string.Empty) {
                // Without a name, uses the enum member name plus " 1" when the index is 1.
                var index = idx >= 0 ? string.Format(" {0}", idx) : string.Empty;
                name = Enum.GetName(typeof(RdmParameterId), newId) + index;
            }

            result = new RdmParameterIdWrapper(newId, name, idx);
            return true;
        }
    }
}
