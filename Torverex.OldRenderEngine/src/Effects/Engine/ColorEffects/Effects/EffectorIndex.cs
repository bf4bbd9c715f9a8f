using System;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    /// <summary>
    /// Static 2D tree over a range of effector positions, answering which of them lie inside a
    /// rectangle. The returned indices are relative to the first effector of the range. The
    /// working arrays come from the allocators given at construction and go back through
    /// <see cref="Release"/>.
    /// </summary>
    internal sealed class EffectorIndex
    {
        #region Delegates

        public delegate int[] IntBufferAllocator(int length, out object token);

        public delegate double[] DoubleBufferAllocator(int length, out object token);

        public delegate void BufferReleaser(object token);

        #endregion

        #region Fields

        private readonly BufferReleaser intReleaser;
        private readonly BufferReleaser doubleReleaser;

        private readonly int count;

        /// <summary>
        /// Effector numbers (relative to the range start) in tree order: each node's median sits
        /// in the middle of its slice.
        /// </summary>
        private int[] order;
        private object orderToken;

        /// <summary>
        /// Per tree position (the node's median): slice start, slice end and split axis (0 = X, 1 = Y).
        /// </summary>
        private int[] nodes;
        private object nodesToken;

        private double[] xs;
        private object xsToken;
        private double[] ys;
        private object ysToken;

        /// <summary>
        /// Sort keys while building.
        /// </summary>
        private double[] keys;
        private object keysToken;

        private RegionRect bounds;
        private int maxLevel;

        #endregion

        #region Construction

        public EffectorIndex(Vector2D[] effectors, int start, int count, IntBufferAllocator intAllocator, BufferReleaser intReleaser, DoubleBufferAllocator doubleAllocator, BufferReleaser doubleReleaser)
        {
            this.intReleaser = intReleaser;
            this.doubleReleaser = doubleReleaser;

            // Effectors beyond the end of the array are not indexed.
            this.count = Math.Max(0, Math.Min(count, effectors.Length - start));
            if (this.count == 0)
            {
                return;
            }

            order = intAllocator(this.count, out orderToken);
            nodes = intAllocator(this.count * 3, out nodesToken);
            xs = doubleAllocator(this.count, out xsToken);
            ys = doubleAllocator(this.count, out ysToken);
            keys = doubleAllocator(this.count, out keysToken);

            bounds = new RegionRect(double.MaxValue, double.MaxValue, double.MinValue, double.MinValue);
            for (var i = 0; i < this.count; i++)
            {
                var point = effectors[start + i];
                order[i] = i;
                xs[i] = point.X;
                ys[i] = point.Y;
                bounds.xCoord = Math.Min(bounds.xCoord, point.X);
                bounds.yCoord = Math.Min(bounds.yCoord, point.Y);
                bounds.xMax = Math.Max(bounds.xMax, point.X);
                bounds.yMax = Math.Max(bounds.yMax, point.Y);
            }

            Build(0, this.count, 0);

            doubleReleaser?.Invoke(keysToken);
            keys = null;
            keysToken = null;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates a stack deep enough for a query of this tree; one per querying thread.
        /// </summary>
        public RegionStack GetRegionStack()
        {
            return new RegionStack(2 * (maxLevel + 2));
        }

        /// <summary>
        /// Writes the numbers of the effectors inside <paramref name="region"/> (bounds included)
        /// into <paramref name="result"/> and returns how many there are.
        /// </summary>
        public unsafe int Query(RegionRect region, int[] result, RegionStack stack)
        {
            if (count == 0 || !region.Intersects(bounds))
            {
                return 0;
            }

            var found = 0;
            stack.Clear();
            fixed (RegionStackEntry* entries = stack.parents)
            {
                var rect = bounds;
                stack.Push(ref rect, Median(0, count), false, entries);
                while (!stack.IsEmpty)
                {
                    stack.Pop(out rect, out var median, out _, entries);
                    var lo = nodes[median * 3];
                    var hi = nodes[median * 3 + 1];
                    var axis = nodes[median * 3 + 2];

                    if (region.ContainsRect(rect))
                    {
                        // The whole slice lies inside: no further tests.
                        for (var i = lo; i < hi; i++)
                        {
                            result[found++] = order[i];
                        }
                        continue;
                    }

                    var number = order[median];
                    if (region.IsOn(xs[number], ys[number]))
                    {
                        result[found++] = number;
                    }

                    var split = axis == 0 ? xs[number] : ys[number];
                    if (median > lo)
                    {
                        var lower = rect;
                        if (axis == 0)
                        {
                            lower.xMax = split;
                        }
                        else
                        {
                            lower.yMax = split;
                        }
                        if (region.Intersects(lower))
                        {
                            stack.Push(ref lower, Median(lo, median), false, entries);
                        }
                    }
                    if (median + 1 < hi)
                    {
                        var upper = rect;
                        if (axis == 0)
                        {
                            upper.xCoord = split;
                        }
                        else
                        {
                            upper.yCoord = split;
                        }
                        if (region.Intersects(upper))
                        {
                            stack.Push(ref upper, Median(median + 1, hi), true, entries);
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Gives the working arrays back; the index answers no queries afterwards.
        /// </summary>
        public void Release()
        {
            if (order != null)
            {
                intReleaser?.Invoke(orderToken);
                intReleaser?.Invoke(nodesToken);
                doubleReleaser?.Invoke(xsToken);
                doubleReleaser?.Invoke(ysToken);
                order = null;
                nodes = null;
                xs = null;
                ys = null;
            }
        }

        #endregion

        #region Private methods

        private static int Median(int lo, int hi)
        {
            return lo + (hi - lo) / 2;
        }

        /// <summary>
        /// Sorts the slice along the axis of its level and recurses into both halves around the
        /// median, alternating X and Y.
        /// </summary>
        private void Build(int lo, int hi, int level)
        {
            if (hi <= lo)
            {
                return;
            }

            if (level > maxLevel)
            {
                maxLevel = level;
            }

            var axis = level & 1;
            if (hi - lo > 1)
            {
                var coordinates = axis == 0 ? xs : ys;
                for (var i = lo; i < hi; i++)
                {
                    keys[i] = coordinates[order[i]];
                }
                Array.Sort(keys, order, lo, hi - lo);
            }

            var median = Median(lo, hi);
            nodes[median * 3] = lo;
            nodes[median * 3 + 1] = hi;
            nodes[median * 3 + 2] = axis;

            Build(lo, median, level + 1);
            Build(median + 1, hi, level + 1);
        }

        #endregion
    }
}
