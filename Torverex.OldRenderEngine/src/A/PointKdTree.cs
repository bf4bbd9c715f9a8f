/*
 * Builds a balanced two-dimensional k-d tree over copied point coordinates, and defines a family
 * of colour blend methods that each come with a factory. The tree is set up by Initialize. It
 * copies the X and Y values, sorts one index array per axis, records each point's rank on both
 * axes, and hands everything to Build. Build recursively picks a median, splitting on X at even
 * depths and on Y at odd ones, and stores the nodes in heap order. Arrays are obtained and
 * returned through the allocator and releaser delegates, so callers can pool them. Each blend
 * method mixes a computed colour into the destination buffer in place, weighted by source alpha.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects;
using Torverex.Scripting.Compatibility;
using ProPhotoColor = Torverex.Scripting.Compatibility.ProPhotoColor;

namespace A
{
    /// <summary>
    ///     Balanced two-dimensional k-d tree over a set of points.
    /// </summary>
    internal sealed partial class PointKdTree
    {
        /// <summary>
        /// Returns an array of at least the requested size, plus an opaque context that is handed
        /// back to the matching releaser.
        /// </summary>
        public delegate int[] IntArrayAllocator(int size, out object context);

        public delegate double[] DoubleArrayAllocator(int size, out object context);

        /// <summary>
        /// Called only with a non-null context, as filtered by ReleaseIntArray and
        /// ReleaseDoubleArray.
        /// </summary>
        public delegate void ArrayReleaser(object context);

        /// <summary>
        /// Default instances use the static allocators below, which return null contexts, so the
        /// releasers are never invoked for them.
        /// </summary>
        private readonly IntArrayAllocator allocateIntArray;
        private readonly DoubleArrayAllocator allocateDoubleArray;
        private readonly ArrayReleaser releaseIntArray;
        private readonly ArrayReleaser releaseDoubleArray;
        /// <summary>
        /// Number of points in the tree; after Initialize, nodes occupy heap slots 0 to count-1
        /// with no gaps.
        /// </summary>
        private int count;
        /// <summary>
        /// Private copies of the input coordinates, indexed by the point's position relative to
        /// start, so the tree does not read the caller's array after Initialize.
        /// </summary>
        private double[] xValues;
        private double[] yValues;
        /// <summary>
        /// Heap-ordered node array: slot i holds a point index, and its children sit in slots 2i+1
        /// and 2i+2.
        /// </summary>
        private int[] tree;
        /// <summary>
        /// Contexts from the allocator for the three kept arrays; Reset gives them back to the
        /// releasers.
        /// </summary>
        private object xValuesContext;
        private object yValuesContext;
        private object treeContext;
        /// <summary>
        /// Bounding box of all points. Initialize starts it at MaxValue/MinValue, and Build widens
        /// it as each node is placed.
        /// </summary>
        private double minX;
        private double maxX;
        private double minY;
        private double maxY;
        /// <summary>
        /// Deepest level reached by Build, with the root at depth 1; a single point gives 1 and
        /// seven points give 3.
        /// </summary>
        private int maxDepth;

        /// <summary>
        ///     Constructor with default memory management.
        /// </summary>
        public PointKdTree()
        {
            allocateIntArray = AllocateIntArray;
            releaseIntArray = ReleaseNothing;
            allocateDoubleArray = AllocateDoubleArray;
            releaseDoubleArray = ReleaseNothing;
        }

        /// <summary>
        ///     Constructor with default memory management.
        /// </summary>
        public PointKdTree(Vector2D[] points)
        {
            allocateIntArray = AllocateIntArray;
            releaseIntArray = ReleaseNothing;
            allocateDoubleArray = AllocateDoubleArray;
            releaseDoubleArray = ReleaseNothing;
            // Uses the whole array; a null array throws here, before Initialize, because Length is
            // read.
            Initialize(points, 0, points.Length);
        }

        /// <summary>
        ///     Constructor with default memory management.
        /// </summary>
        public PointKdTree(Vector2D[] points, int start, int length)
        {
            allocateIntArray = AllocateIntArray;
            releaseIntArray = ReleaseNothing;
            allocateDoubleArray = AllocateDoubleArray;
            releaseDoubleArray = ReleaseNothing;
            Initialize(points, start, length);
        }

        /// <summary>
        ///     Constructor with custom memory management.
        /// </summary>
        public PointKdTree(Vector2D[] points, int start, int length, IntArrayAllocator intAllocator, ArrayReleaser intReleaser, DoubleArrayAllocator doubleAllocator, ArrayReleaser doubleReleaser)
        {
            // The allocators must return arrays of at least the requested size, because Initialize
            // pins them and writes length entries.
            allocateIntArray = intAllocator;
            releaseIntArray = intReleaser;
            allocateDoubleArray = doubleAllocator;
            releaseDoubleArray = doubleReleaser;
            Initialize(points, start, length);
        }

        /// <summary>
        /// A fresh managed array needs no release, so the context is null and ReleaseIntArray skips
        /// the releaser.
        /// </summary>
        private static int[] AllocateIntArray(int size, out object context)
        {
            context = null;
            return new int[size];
        }

        private static double[] AllocateDoubleArray(int size, out object context)
        {
            context = null;
            return new double[size];
        }

        /// <summary>
        /// No-op releaser for the default constructors; ReleaseIntArray and ReleaseDoubleArray skip
        /// it anyway, because the default contexts are null.
        /// </summary>
        private static void ReleaseNothing(object context)
        {
        }

        /// <summary>
        /// Reorders indices[low..high] by values[index] without moving the values: a middle-pivot
        /// quicksort that switches to bubble sort on small ranges; it is not stable, so equal
        /// values may come out in any order.
        /// </summary>
        private static unsafe void Sort(double* values, int* indices, int low, int high)
        {
            int lastSwap, current;
            double currentValue;
            int i, next;
            double nextValue;

            // when the partition gets as small as this, employ a bubble sort since there are few elements
            if (high - low < 32)
            {
                // Each pass carries the largest value seen so far to the right, so the range
                // shrinks from the top.
                while (low < high)
                {
                    // If the pass makes no swap, lastSwap stays at low and the loop ends. For
                    // values [3,1,2], the first pass swaps twice, leaving lastSwap=1, and the
                    // second pass swaps nothing.
                    lastSwap = low;
                    current = indices[low];
                    currentValue = values[current];
                    for (i = low; i < high; i++)
                    {
                        next = indices[i + 1];
                        nextValue = values[next];
                        if (currentValue > nextValue)
                        {
                            indices[i + 1] = current;
                            indices[i] = next;
                            lastSwap = i;
                        }
                        else
                        {
                            current = next;
                            currentValue = nextValue;
                        }
                    }
                    // Entries after the last swap are already in final order, so the next pass
                    // stops there.
                    high = lastSwap;
                }

                return;
            }

            int left = low, right = high;

            // The pivot is read by value before the loop, so swaps that move its index do not
            // change it.
            double pivot = values[indices[low + ((high - low) >> 1)]];
            while (left < right)
            {
                while (values[indices[left]] < pivot)
                {
                    left++;
                }

                while (values[indices[right]] > pivot)
                {
                    right--;
                }

                // Equal-to-pivot entries are swapped too, which keeps both scans moving when many
                // values are equal.
                if (left <= right)
                {
                    // swap the guys, they are on the wrong side.
                    int swap = indices[left];
                    indices[left++] = indices[right];
                    indices[right--] = swap;
                }
            }

            // After the scans cross, [low, right] holds values no greater than the pivot and
            // [left, high] holds values no smaller; the middle, if any, equals the pivot.
            if (low < right)
            {
                Sort(values, indices, low, right);
            }

            if (left < high)
            {
                Sort(values, indices, left, high);
            }
        }

        /// <summary>
        ///     Resets the state of the algorithm.
        /// </summary>
        public void Reset()
        {
            // Contexts are released before the array references are cleared, and each context is
            // set to null, so calling Reset twice releases nothing twice.
            ReleaseDoubleArray(ref xValuesContext);
            ReleaseDoubleArray(ref yValuesContext);
            ReleaseIntArray(ref treeContext);

            xValues = null;
            yValues = null;
            tree = null;

            // Reset some of the internal states to enable multiple uses.
            minX = maxX = minY = maxY = 0.0;
            // With maxDepth at zero, CreateMemoryPackage on an empty tree passes 0 to
            // RangeSearchContext.
            maxDepth = 0;

            count = 0;
        }

        /// <summary>
        ///     Creates a empty memory package that may be reused.
        /// </summary>
        /// <returns>The memory package.</returns>
        public RangeSearchContext CreateMemoryPackage()
        {
            // Uses the depth recorded by the last Build, so a package made before Initialize, or
            // kept across a re-initialisation with deeper data, reflects the old depth.
            return new RangeSearchContext(maxDepth);
        }

        /// <summary>
        ///     Initializes the algorithm. This may include sorting the input.
        /// </summary>
        /// <param name="points">The input values.</param>
        /// <param name="start">The starting index.</param>
        /// <param name="length">The number of values (starting from the index) that will be used.</param>
        public unsafe void Initialize(Vector2D[] points, int start, int length)
        {
            // Clears any previous tree first, so a null or empty input leaves tree null and Query
            // returns null.
            Reset();
            if (points != null && length > 0)
            {
                // Initialize
                minX = double.MaxValue;
                // Sentinels let the first node placed by Build replace every bound.
                minY = double.MaxValue;
                maxX = double.MinValue;
                maxY = double.MinValue;
                count = length;

                // Each point's slot i here corresponds to points[start + i]; the indices that
                // Query reports use this offset-free numbering.
                xValues = allocateDoubleArray(length, out xValuesContext);
                yValues = allocateDoubleArray(length, out yValuesContext);
                tree = allocateIntArray(length, out treeContext);
                object sortedByXContext, sortedByYContext, scratchContext, rankXContext, rankYContext;
                fixed (double* xs = xValues, ys = yValues)
                fixed (int* sortedByX = allocateIntArray(length, out sortedByXContext), sortedByY = allocateIntArray(length, out sortedByYContext), scratch = allocateIntArray(length, out scratchContext), rankX = allocateIntArray(length, out rankXContext), rankY = allocateIntArray(length, out rankYContext))
                {
                    for (int i = 0; i < length; i++)
                    {
                        // A start + length beyond the array ends throws IndexOutOfRangeException
                        // here, after the arrays have been allocated.
                        Vector2D point = points[i + start];
                        xs[i] = point.X;
                        ys[i] = point.Y;
                    }

                    // Start with the original order and ranks on both axes.
                    for (int i = 0; i < length; i++)
                    {
                        // The identity fill must come before the sort branch, because one-point
                        // input is never sorted and still needs valid sortedByX and rankX entries.
                        sortedByX[i] = sortedByY[i] = rankX[i] = rankY[i] = i;
                    }

                    // One point needs no sorting; Build then takes the median at index 0 and reads
                    // its rank 0 from above, not a stale value of a reused array.
                    if (length > 1)
                    {
                        // Sort takes an inclusive high bound, hence length - 1.
                        Sort(xs, sortedByX, 0, length - 1);

                        for (int i = 0; i < length; i++)
                        {
                            // Inverts the sorted order, so rankX[p] is point p's position on the X
                            // axis; ties get distinct ranks in whatever order Sort left them.
                            rankX[sortedByX[i]] = i;
                        }

                        Sort(ys, sortedByY, 0, length - 1);
                        for (int i = 0; i < length; i++)
                        {
                            rankY[sortedByY[i]] = i;
                        }
                    }

                    // The root is node 0 at depth 1 and splits on X; the Y arrays are passed as
                    // the other axis so Build can keep them in step.
                    Build(0, xs, sortedByX, rankX, 0, length - 1, ys, sortedByY, rankY, scratch, 1);
                }

                // The five temporary arrays are released only after the fixed block has unpinned
                // them; the tree keeps only xValues, yValues and tree.
                ReleaseIntArray(ref sortedByXContext);
                ReleaseIntArray(ref sortedByYContext);
                ReleaseIntArray(ref scratchContext);
                ReleaseIntArray(ref rankXContext);
                ReleaseIntArray(ref rankYContext);
            }
        }

        /// <summary>
        ///     Runs a query over the tree.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="memory">The memory package. May be provided empty.</param>
        /// <returns>An array containing the indices of the values found.</returns>
        public int[] Query(StableRectangle query, RangeSearchContext memory)
        {
            if (tree != null)
            {
                // Sized to the whole node array, because a query can match every point.
                int[] buffer = new int[tree.Length];
                int found = Query(query, buffer, memory);
                int[] result = new int[found];

                // Trims to exactly the number of matches; no matches gives an empty array, while
                // an uninitialised tree gives null.
                System.Array.Copy(buffer, result, found);

                return result;
            }

            return null;
        }

        /// <summary>
        /// Places the median of positions start..end of the current axis at this node, then
        /// repartitions the other axis around it and recurses with the axes swapped. On entry,
        /// sorted[start..end] and otherSorted[start..end] hold the same points, each ordered by its
        /// own axis, and rank and otherRank give each point's position in them.
        /// </summary>
        private unsafe void Build(int node, double* values, int* sorted, int* rank, int start, int end, double* otherValues, int* otherSorted, int* otherRank, int* scratch, int depth)
        {
            int length = end - start + 1;
            // Picks the size of the left subtree so the tree is complete with its bottom level
            // filled from the left, which keeps node slots packed into 0..count-1.
            int median = start;
            if (length > 1)
            {
                int remaining = length;
                int levels = -1;

                // Computes levels = floor(log2 length); for length 6 it goes 6, 3, 1, 0, giving 2.
                while (remaining > 0)
                {
                    remaining = remaining >> 1;
                    levels += 1;
                }

                int fullSize = 1 << levels;
                int fullCount = fullSize - 1;
                int lastLevelCount = length - fullCount;
                int halfSize = fullSize >> 1;
                int leftFullCount = halfSize - 1;
                // For length 6: fullSize 4, fullCount 3, lastLevelCount 3, halfSize 2,
                // leftFullCount 1, so median = start + 1 + 2. That leaves three points on the left
                // and two on the right, matching a six-node complete tree.
                median += leftFullCount + (lastLevelCount < halfSize ? lastLevelCount : halfSize);
            }

            // Position median in the current axis order is the split point; every position in
            // start..end becomes a node exactly once across the recursion.
            int pointIndex = sorted[median];

            tree[node] = pointIndex;

            if (depth > maxDepth)
            {
                maxDepth = depth;
            }

            // The bounding box is read from the coordinate fields rather than from the values
            // parameter, so it covers both axes whichever axis this depth splits on.
            double x = xValues[pointIndex];

            if (x < minX)
            {
                minX = x;
            }

            if (x > maxX)
            {
                maxX = x;
            }

            double y = yValues[pointIndex];

            if (y < minY)
            {
                minY = y;
            }

            if (y > maxY)
            {
                maxY = y;
            }

            // Stable-partitions the other axis: walking it in order and sending points by their
            // current-axis rank keeps each side sorted on the other axis for the child calls.
            int* scratchItem = &scratch[start], otherItem = &otherSorted[start];

            int left = start, right = median + 1;

            int* current = otherItem, last = &otherSorted[end];
            while (current <= last)
            {
                int item = *current++;

                int itemRank = rank[item];

                // Comparing ranks, not coordinates, splits points with equal coordinates exactly
                // at the median and skips only the median point itself.
                if (itemRank < median)
                {
                    scratch[left] = item;
                    otherRank[item] = left;
                    left++;
                }
                else
                if (itemRank > median)
                {
                    scratch[right] = item;
                    otherRank[item] = right;
                    right++;
                }
            }

            // Copies the partition back, including the scratch slot at median, which was not
            // written in this call; that position is outside both child ranges, so the children
            // never read it.
            while (otherItem <= last)
            {
                *otherItem++ = *scratchItem++;
            }

            // Heap layout: children of node k are 2k+1 and 2k+2, so no child pointers are stored.
            int leftChild = (node << 1) + 1, rightChild = leftChild + 1;

            // The child's sorted and rank arrays are the parent's other-axis arrays, just
            // partitioned and re-ranked. The child's other-axis arrays are the parent's originals,
            // still valid because positions in each half did not move.
            if (median > start)
            {
                Build(leftChild, otherValues, otherSorted, otherRank, start, median - 1, values, sorted, rank, scratch, depth + 1);
            }

            if (median < end)
            {
                Build(rightChild, otherValues, otherSorted, otherRank, median + 1, end, values, sorted, rank, scratch, depth + 1);
            }
        }

        /// <summary>
        /// Appends the point indices of a node and all its descendants to result, depth first,
        /// using stack as an explicit stack instead of recursion.
        /// </summary>
        private unsafe void Collect(int node, int[] result, ref int resultCount, int* treeItems, int* stack)
        {
            *stack = node;
            // The starting node is pushed by writing stack[0] directly, so top begins at 1.
            int top = 1;

            int nodeCount = count;

            while (top > 0)
            {
                // Pops, then records the point index stored in that heap slot.
                int current = stack[--top];
                result[resultCount++] = treeItems[current];

                // Children are checked against count because the packed heap holds no node at or
                // past that index; when the left child is missing, the right child, one slot
                // later, is missing too.
                int leftChild = (current << 1) + 1;
                if (leftChild < nodeCount)
                {
                    stack[top++] = leftChild;

                    int rightChild = leftChild + 1;
                    if (rightChild < nodeCount)
                    {
                        stack[top++] = rightChild;
                    }
                }
            }
        }

        /// <summary>
        /// Nulls the caller's context after releasing, so a later call with the same field does
        /// nothing.
        /// </summary>
        private void ReleaseIntArray(ref object context)
        {
            if (context != null)
            {
                releaseIntArray(context);
                context = null;
            }
        }

        private void ReleaseDoubleArray(ref object context)
        {
            if (context != null)
            {
                releaseDoubleArray(context);
                context = null;
            }
        }
    }
}

namespace A
{
    /// <summary>
    /// Registered with the ColorBurnColorBlendMethod type key; instances are built with the owner,
    /// id and design-time identifier passed through unchanged.
    /// </summary>
    internal sealed class ColorBurnColorBlendMethodFactory : ContentObjectFactory
    {
        internal ColorBurnColorBlendMethodFactory() : base(ColorBurnColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ColorBurnColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    public sealed class ColorBurnColorBlendMethodImpl : RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<ProPhotoColor>, IRuntimeContentObject
    {
        /// <summary>
        /// One shared factory per blend class, created when the class is first used.
        /// </summary>
        public static readonly ContentObjectFactory Factory = new A.ColorBurnColorBlendMethodFactory();

        public ColorBurnColorBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, ColorBurnColorBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// Blends each source pixel over the matching destination pixel in place, weighted by
        /// source alpha; the source buffer is only read.
        /// </summary>
        public unsafe void Blend(IValueBuffer<ProPhotoColor> srcBuffer, IValueBuffer<ProPhotoColor> dstBuffer)
        {
            if (srcBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7505));
            }

            if (dstBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7524));
            }

            // Buffers of different lengths are rejected before any pixel is written, so a failed
            // call leaves the destination unchanged.
            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new ArgumentException(A.UWD.K(7543));
            }

            // Pins both data arrays so the loop can step raw pointers through them in parallel.
            fixed (ProPhotoColor* pSrc = srcBuffer.Data)
            fixed (ProPhotoColor* pDst = dstBuffer.Data)
            {
                ProPhotoColor* src = pSrc;
                ProPhotoColor* dst = pDst;

                for (int i = 0, n = dstBuffer.Length; i < n; i++)
                {
                    float ha = src->A;
                    float ba = 1.0f - ha;

                    float r = 0, g = 0, b = 0;

                    // Color burn per channel: a source value of zero or below gives 0. Otherwise
                    // (1 - dst) / src is compared to 1. With dst 0.6 and src 0.5 that is 0.8,
                    // giving 0.2; with dst 0.2 it is 1.6, so the result stays 0.
                    if (src->R > 0)
                    {
                        float n2 = (1 - dst->R) / src->R;

                        if (n2 < 1)
                        {
                            r = 1 - n2;
                        }
                    }

                    if (src->G > 0)
                    {
                        float n2 = (1 - dst->G) / src->G;

                        if (n2 < 1)
                        {
                            g = 1 - n2;
                        }
                    }

                    if (src->B > 0)
                    {
                        float n2 = (1 - dst->B) / src->B;

                        if (n2 < 1)
                        {
                            b = 1 - n2;
                        }
                    }

                    // Source-over mix: at alpha 1 the destination becomes the burn result, and at
                    // alpha 0 it is unchanged.
                    dst->R = r * ha + dst->R * ba;
                    dst->G = g * ha + dst->G * ba;
                    dst->B = b * ha + dst->B * ba;
                    // Output alpha is srcA + dstA * (1 - srcA); for srcA 0.5 and dstA 0.5 that
                    // gives 0.75.
                    dst->A = ha + dst->A * ba;

                    src++;
                    dst++;
                }
            }
        }
    }
}

namespace A
{
    internal sealed class ColorColorBlendMethodFactory : ContentObjectFactory
    {
        internal ColorColorBlendMethodFactory() : base(ColorColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ColorColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    public sealed class ColorColorBlendMethodImpl : RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<ProPhotoColor>, IRuntimeContentObject
    {
        public static readonly ContentObjectFactory Factory = new A.ColorColorBlendMethodFactory();

        public ColorColorBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, ColorColorBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        public unsafe void Blend(IValueBuffer<ProPhotoColor> srcBuffer, IValueBuffer<ProPhotoColor> dstBuffer)
        {
            if (srcBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7505));
            }

            if (dstBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7524));
            }

            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new ArgumentException(A.UWD.K(7543));
            }

            fixed (ProPhotoColor* pSrc = srcBuffer.Data)
            fixed (ProPhotoColor* pDst = dstBuffer.Data)
            {
                ProPhotoColor* src = pSrc;
                ProPhotoColor* dst = pDst;

                for (int i = 0, n = dstBuffer.Length; i < n; i++)
                {
                    // Both colours are wrapped in SRgbColor so that one colour's Luminosity
                    // property can be copied onto the other.
                    SRgbColor srcHSL = new SRgbColor(src->R, src->G, src->B);
                    SRgbColor dstHSL = new SRgbColor(dst->R, dst->G, dst->B);

                    // The source colour takes on the destination's luminosity before its R, G and
                    // B are read back for the mix.
                    srcHSL.Luminosity = dstHSL.Luminosity;

                    float ha = src->A;
                    float ba = 1.0f - ha;

                    dst->R = srcHSL.R * ha + dst->R * ba;
                    dst->G = srcHSL.G * ha + dst->G * ba;
                    dst->B = srcHSL.B * ha + dst->B * ba;
                    dst->A = ha + dst->A * ba;

                    src++;
                    dst++;
                }
            }
        }
    }
}

namespace A
{
    internal sealed class ColorDodgeColorBlendMethodFactory : ContentObjectFactory
    {
        internal ColorDodgeColorBlendMethodFactory() : base(ColorDodgeColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ColorDodgeColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    public sealed class ColorDodgeColorBlendMethodImpl : RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<ProPhotoColor>, IRuntimeContentObject
    {
        public static readonly ContentObjectFactory Factory = new A.ColorDodgeColorBlendMethodFactory();

        public ColorDodgeColorBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, ColorDodgeColorBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        public unsafe void Blend(IValueBuffer<ProPhotoColor> srcBuffer, IValueBuffer<ProPhotoColor> dstBuffer)
        {
            if (srcBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7505));
            }

            if (dstBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7524));
            }

            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new ArgumentException(A.UWD.K(7543));
            }

            fixed (ProPhotoColor* pSrc = srcBuffer.Data)
            fixed (ProPhotoColor* pDst = dstBuffer.Data)
            {
                ProPhotoColor* src = pSrc;
                ProPhotoColor* dst = pDst;

                for (int i = 0, n = dstBuffer.Length; i < n; i++)
                {
                    float ha = src->A;
                    float ba = 1.0f - ha;

                    // Defaults of 1 cover source channels at or above 1 and quotients of 1 or
                    // more.
                    float r = 1, g = 1, b = 1;

                    // Color dodge per channel: dst / (1 - src), capped at 1. With dst 0.3 and src
                    // 0.5 the result is 0.6; with dst 0.6 and src 0.5 the quotient is 1.2, so it
                    // stays 1.
                    if (src->R < 1)
                    {
                        float n2 = dst->R / (1 - src->R);
                        if (n2 < 1)
                        {
                            r = n2;
                        }
                    }

                    if (src->G < 1)
                    {
                        float n2 = dst->G / (1 - src->G);
                        if (n2 < 1)
                        {
                            g = n2;
                        }
                    }

                    if (src->B < 1)
                    {
                        float n2 = dst->B / (1 - src->B);
                        if (n2 < 1)
                        {
                            b = n2;
                        }
                    }

                    dst->R = r * ha + dst->R * ba;
                    dst->G = g * ha + dst->G * ba;
                    dst->B = b * ha + dst->B * ba;
                    dst->A = ba * dst->A + ha;

                    src++;
                    dst++;
                }
            }
        }
    }
}

namespace A
{
    internal sealed class DarkenColorBlendMethodFactory : ContentObjectFactory
    {
        internal DarkenColorBlendMethodFactory() : base(DarkenColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new DarkenColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    public sealed class DarkenColorBlendMethodImpl : RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<ProPhotoColor>, IRuntimeContentObject
    {
        public static readonly ContentObjectFactory Factory = new A.DarkenColorBlendMethodFactory();

        public DarkenColorBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, DarkenColorBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        public unsafe void Blend(IValueBuffer<ProPhotoColor> srcBuffer, IValueBuffer<ProPhotoColor> dstBuffer)
        {
            if (srcBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7505));
            }

            if (dstBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7524));
            }

            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new ArgumentException(A.UWD.K(7543));
            }

            fixed (ProPhotoColor* pSrc = srcBuffer.Data)
            fixed (ProPhotoColor* pDst = dstBuffer.Data)
            {
                ProPhotoColor* src = pSrc;
                ProPhotoColor* dst = pDst;

                for (int i = 0, n = dstBuffer.Length; i < n; i++)
                {
                    float ha = src->A;
                    float ba = 1.0f - ha;

                    // Darken per channel: the smaller of source and destination is mixed in. When
                    // the source is not smaller, both terms use dst, so the channel keeps its
                    // value apart from rounding.
                    dst->R = src->R < dst->R ? src->R * ha + dst->R * ba : dst->R * ha + dst->R * ba;
                    dst->G = src->G < dst->G ? src->G * ha + dst->G * ba : dst->G * ha + dst->G * ba;
                    dst->B = src->B < dst->B ? src->B * ha + dst->B * ba : dst->B * ha + dst->B * ba;
                    dst->A = ba * dst->A + ha;

                    src++;
                    dst++;
                }
            }
        }
    }
}

namespace A
{
    internal sealed class DifferenceColorBlendMethodFactory : ContentObjectFactory
    {
        internal DifferenceColorBlendMethodFactory() : base(DifferenceColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new DifferenceColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    public sealed class DifferenceColorBlendMethodImpl : RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<ProPhotoColor>, IRuntimeContentObject
    {
        public static readonly ContentObjectFactory Factory = new A.DifferenceColorBlendMethodFactory();

        public DifferenceColorBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, DifferenceColorBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        public unsafe void Blend(IValueBuffer<ProPhotoColor> srcBuffer, IValueBuffer<ProPhotoColor> dstBuffer)
        {
            if (srcBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7505));
            }

            if (dstBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7524));
            }

            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new ArgumentException(A.UWD.K(7543));
            }

            fixed (ProPhotoColor* pSrc = srcBuffer.Data)
            fixed (ProPhotoColor* pDst = dstBuffer.Data)
            {
                ProPhotoColor* src = pSrc;
                ProPhotoColor* dst = pDst;

                for (int i = 0, n = dstBuffer.Length; i < n; i++)
                {
                    float ha = src->A;
                    float ba = 1.0f - ha;

                    // Absolute difference per channel; src 0.2 and dst 0.7 give 0.5 whichever is
                    // larger.
                    float r = System.Math.Abs(dst->R - src->R);
                    float g = System.Math.Abs(dst->G - src->G);
                    float b = System.Math.Abs(dst->B - src->B);

                    dst->R = r * ha + dst->R * ba;
                    dst->G = g * ha + dst->G * ba;
                    dst->B = b * ha + dst->B * ba;
                    dst->A = ba * dst->A + ha;

                    src++;
                    dst++;
                }
            }
        }
    }
}

namespace A
{
    internal sealed class DivideColorBlendMethodFactory : ContentObjectFactory
    {
        internal DivideColorBlendMethodFactory() : base(DivideColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new DivideColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    public class DivideColorBlendMethodImpl : RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<ProPhotoColor>, IRuntimeContentObject
    {
        public static readonly ContentObjectFactory Factory = new A.DivideColorBlendMethodFactory();

        public DivideColorBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, DivideColorBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        public unsafe void Blend(IValueBuffer<ProPhotoColor> srcBuffer, IValueBuffer<ProPhotoColor> dstBuffer)
        {
            if (srcBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7505));
            }

            if (dstBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7524));
            }

            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new ArgumentException(A.UWD.K(7543));
            }

            fixed (ProPhotoColor* pSrc = srcBuffer.Data)
            fixed (ProPhotoColor* pDst = dstBuffer.Data)
            {
                ProPhotoColor* src = pSrc;
                ProPhotoColor* dst = pDst;

                for (int i = 0, n = dstBuffer.Length; i < n; i++)
                {
                    float ha = src->A;
                    float ba = 1.0f - ha;

                    // Channels whose source or destination magnitude is at or below float.Epsilon
                    // fall back to 1 instead of dividing.
                    float r = 1, g = 1, b = 1;

                    if (System.Math.Abs(src->R) > float.Epsilon && System.Math.Abs(dst->R) > float.Epsilon)
                    {
                        // Source is divided by destination, and the result is not clamped: src 0.8
                        // over dst 0.4 gives 2 before the alpha mix.
                        r = src->R / dst->R;
                    }

                    if (System.Math.Abs(src->G) > float.Epsilon && System.Math.Abs(dst->G) > float.Epsilon)
                    {
                        g = src->G / dst->G;
                    }

                    if (System.Math.Abs(src->B) > float.Epsilon && System.Math.Abs(dst->B) > float.Epsilon)
                    {
                        b = src->B / dst->B;
                    }

                    dst->R = r * ha + dst->R * ba;
                    dst->G = g * ha + dst->G * ba;
                    dst->B = b * ha + dst->B * ba;
                    dst->A = ba * dst->A + ha;

                    src++;
                    dst++;
                }
            }
        }
    }
}

namespace A
{
    internal sealed class ExclusionColorBlendMethodFactory : ContentObjectFactory
    {
        internal ExclusionColorBlendMethodFactory() : base(ExclusionColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ExclusionColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    public sealed class ExclusionColorBlendMethodImpl : RuntimeContentObject, Torverex.OldRenderEngine.Effects.Engine.IContentBlendMethod<ProPhotoColor>, IRuntimeContentObject
    {
        public static readonly ContentObjectFactory Factory = new A.ExclusionColorBlendMethodFactory();

        public ExclusionColorBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, ExclusionColorBlendMethod.Type, id, designTimeObjectIdentificator)
        {
        }

        public unsafe void Blend(IValueBuffer<ProPhotoColor> srcBuffer, IValueBuffer<ProPhotoColor> dstBuffer)
        {
            if (srcBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7505));
            }

            if (dstBuffer == null)
            {
                throw new ArgumentNullException(A.UWD.K(7524));
            }

            if (srcBuffer.Length != dstBuffer.Length)
            {
                throw new ArgumentException(A.UWD.K(7543));
            }

            fixed (ProPhotoColor* pSrc = srcBuffer.Data)
            fixed (ProPhotoColor* pDst = dstBuffer.Data)
            {
                ProPhotoColor* src = pSrc;
                ProPhotoColor* dst = pDst;

                for (int i = 0, n = dstBuffer.Length; i < n; i++)
                {
                    float ha = src->A;
                    float ba = 1.0f - ha;

                    // Exclusion per channel: s + d - 2sd. With s 0.5 any d gives 0.5, and with s 1
                    // the result is 1 - d, for example 0.7 when d is 0.3.
                    float r = src->R + dst->R - 2.0f * src->R * dst->R;
                    float g = src->G + dst->G - 2.0f * src->G * dst->G;
                    float b = src->B + dst->B - 2.0f * src->B * dst->B;

                    dst->R = r * ha + dst->R * ba;
                    dst->G = g * ha + dst->G * ba;
                    dst->B = b * ha + dst->B * ba;
                    dst->A = ha + dst->A * ba;

                    src++;
                    dst++;
                }
            }
        }
    }
}

namespace A
{
    /// <summary>
    /// Registered with the HardLightColorBlendMethod type key; CreateInstance builds a
    /// HardLightColorBlendMethodImpl with the given owner, id and design-time identifier.
    /// </summary>
    internal sealed class HardLightColorBlendMethodFactory : ContentObjectFactory
    {
        internal HardLightColorBlendMethodFactory() : base(HardLightColorBlendMethod.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new HardLightColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
