using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// A range of unique ids searched with one DISC_UNIQUE_BRANCH request, both bounds included.
    /// </summary>
    internal sealed class RdmDiscoveryBounds
    {
        public RdmDiscoveryBounds(RdmUniqueId lower, RdmUniqueId upper)
        {
            Lower = lower;
            Upper = upper;
        }

        public RdmUniqueId Lower { get; }

        public RdmUniqueId Upper { get; }

        /// <summary>
        /// True when the range holds a single unique id.
        /// </summary>
        public bool AreBoundsEqual => Lower == Upper;

        /// <summary>
        /// Splits the range in two halves: lower bound to middle, and middle + 1 to upper bound.
        /// A single id range gives itself as the left half and an empty-width right half above it.
        /// </summary>
        public RdmDiscoveryBoundPair Divide()
        {
            ulong middle = Lower.Value + (Upper.Value - Lower.Value) / 2;
            return new RdmDiscoveryBoundPair(new RdmDiscoveryBounds(Lower, new RdmUniqueId(middle)),
                                             new RdmDiscoveryBounds(new RdmUniqueId(middle + 1), Upper));
        }

        public override string ToString()
        {
            return $"{Lower} - {Upper}";
        }
    }

    /// <summary>
    /// The two halves of a divided <see cref="RdmDiscoveryBounds"/>.
    /// </summary>
    internal sealed class RdmDiscoveryBoundPair
    {
        public RdmDiscoveryBoundPair(RdmDiscoveryBounds left, RdmDiscoveryBounds right)
        {
            Left = left;
            Right = right;
        }

        public RdmDiscoveryBounds Left { get; }

        public RdmDiscoveryBounds Right { get; }
    }
}
