/*
 * Prepares DMX output data for a render engine and includes a helper that stores 2D points in a
 * balanced two-axis tree. Triangulator sorts the points by X and by Y, then lays them out as a
 * complete binary tree in heap order, alternating the split axis at each level and tracking the
 * bounding box and the deepest level. Colour conversion slots collect typed channel values into
 * per-converter buffers and map them into float channel blocks, which the ProPhoto renderer
 * returns. FrameUpdateData holds one byte buffer and start byte per universe, and Scheduler passes
 * those buffers to each DMX interface every frame and then finalizes that frame. UniverseRouter
 * keeps a lazily sorted list of channel locations for one universe and caches a
 * UniverseDeserializer built from the locations that fit in the universe.
 * UniversesDmxOutputProtocol keeps the latest update for each universe ID under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Devices.Configuration;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
namespace A {

    internal sealed partial class Triangulator
    {
        /// <summary>
        /// Allocation hooks. Each allocator returns an array together with a context token, and the
        /// matching release delegate later receives that token. The tokens are kept in tempXPtr,
        /// tempYPtr and indexPtr so that Reset can hand the arrays back.
        /// </summary>
        private readonly IntArrayAllocator allocator;
        private readonly DoubleArrayAllocator doubleAllocator;
        private readonly ArrayRelease arrayPool;
        private readonly ArrayRelease doubleArrayPool;
        /// <summary>
        /// Node count of the current tree. CollectIndices uses it as the upper bound for heap
        /// indices.
        /// </summary>
        private int _stackSize;
        /// <summary>
        /// Copies of the point coordinates, indexed by each point's offset from the start argument
        /// of Triangulate.
        /// </summary>
        private double[] _xPtrs;
        private double[] _yPtrs;
        /// <summary>
        /// Tree in heap order: slot i holds a point offset, and its children are slots 2i+1 and
        /// 2i+2.
        /// </summary>
        private int[] _triangleIndices;
        private object tempXPtr;
        private object tempYPtr;
        private object indexPtr;
        /// <summary>
        /// Bounding box of all placed points. It is left at 0 after Reset or after empty input.
        /// </summary>
        private double minX;
        private double _maxX;
        private double minY;
        private double _maxY;
        /// <summary>
        /// Deepest tree level reached, counting the root as level 1.
        /// </summary>
        private int _maxStackIndex;

        /// <summary>
        /// Builds nothing, so GetTriangulatedIndices returns null until Triangulate is called.
        /// </summary>
        public Triangulator()
        {
            allocator = new IntArrayAllocator(AllocateInts);
            arrayPool = new ArrayRelease(ReleaseNothing);
            doubleAllocator = new DoubleArrayAllocator(AllocateDoubles);
            doubleArrayPool = new ArrayRelease(ReleaseNothing);
        }

        public Triangulator(Vector2D[] positions)
        {
            allocator = new IntArrayAllocator(AllocateInts);
            arrayPool = new ArrayRelease(ReleaseNothing);
            doubleAllocator = new DoubleArrayAllocator(AllocateDoubles);
            doubleArrayPool = new ArrayRelease(ReleaseNothing);
            Triangulate(positions, 0, positions.Length);
        }

        public Triangulator(Vector2D[] positions, int start, int count)
        {
            allocator = new IntArrayAllocator(AllocateInts);
            arrayPool = new ArrayRelease(ReleaseNothing);
            doubleAllocator = new DoubleArrayAllocator(AllocateDoubles);
            doubleArrayPool = new ArrayRelease(ReleaseNothing);
            Triangulate(positions, start, count);
        }
        /// <summary>
        /// The supplied release delegates are called only for non-null context tokens, through
        /// Release and ReleaseDoubles.
        /// </summary>
        public Triangulator(Vector2D[] positions, int start, int count, IntArrayAllocator allocator, ArrayRelease arrayPool, DoubleArrayAllocator doubleAllocator, ArrayRelease doubleArrayPool)
        {
            this.allocator = allocator;
            this.arrayPool = arrayPool;
            this.doubleAllocator = doubleAllocator;
            this.doubleArrayPool = doubleArrayPool;
            Triangulate(positions, start, count);
        }

        /// <summary>
        /// The default hooks allocate fresh arrays and return a null context, so Release and
        /// ReleaseDoubles never call ReleaseNothing for them.
        /// </summary>
        private static int[] AllocateInts(int size, out object context) { context = null; return new int[size]; }
        private static double[] AllocateDoubles(int size, out object context) { context = null; return new double[size]; }
        private static void ReleaseNothing(object context) { }

        // In-place quick sort.
        private static unsafe void Sort(double* pi, int* pos, int left, int right)
        {
            // Reorders the permutation pos[left..right] (both bounds inclusive) so that pi[pos[k]]
            // ascends; pi itself is not changed.
            int i, j, t;
            double mid, tmp;

            // Use insertion sort for small subranges
            if (right - left < 32)
            {
                // Each pass carries the largest key to the right end by adjacent swaps, and right
                // then shrinks to the last swap position. For keys [3,1,2], the first pass ends
                // with [1,2,3] and right=1; the second pass makes no swap, sets right=0 and stops.
                while (left < right)
                {
                    i = left;
                    t = pos[left];
                    mid = pi[t];

                    for (j = left; j < right; j++)
                    {
                        var k = pos[j + 1];
                        tmp = pi[k];
                        if (mid > tmp)
                        {
                            pos[j + 1] = t;
                            pos[j] = k;
                            i = j;
                        }
                        else
                        {
                            t = k;
                            mid = tmp;
                        }
                    }

                    right = i;
                }

                return;
            }

            var lo = left;
            var hi = right;

            // Hoare-style partition around the key at the middle position. Afterwards, left..hi
            // holds keys no greater than mid and lo..right holds keys no less than mid.
            mid = pi[pos[(left + right) >> 1]];

            while (lo < hi)
            {
                while (pi[pos[lo]] < mid) lo++;

                while (pi[pos[hi]] > mid) hi--;
                
                // Using <= rather than < lets lo and hi step past an element equal to mid, so both
                // recursive ranges end up smaller than left..right.
                if (lo <= hi)
                {
                    t = pos[lo];
                    pos[lo] = pos[hi];
                    pos[hi] = t;
                    lo++;
                    hi--;
                }
            }

            if (left < hi) Sort(pi, pos, left, hi);
            if (lo < right) Sort(pi, pos, lo, right);
        }

        /// <summary>
        /// Returns the previous arrays through the release hooks before dropping the references.
        /// Triangulate calls this first, so reusing an instance recycles its old buffers.
        /// </summary>
        public void Reset()
        {
            ReleaseDoubles(ref tempXPtr);
            ReleaseDoubles(ref tempYPtr);
            Release(ref indexPtr);
            _xPtrs = null;
            _yPtrs = null;
            _triangleIndices = null;
            minX = 0;
            minY = 0;
            _maxX = 0;
            _maxY = 0;
            _maxStackIndex = 0;
            _stackSize = 0;
        }

        /// <summary>
        /// Passes the deepest level of the last build; before any build, or after empty input, this
        /// is 0.
        /// </summary>
        public HFE CreateStateContainer()
        {
            return new HFE(_maxStackIndex);
        }

        public unsafe void Triangulate(Vector2D[] positions, int start, int count)
        {
            Reset();

            // For null or empty input the object stays in its reset state, with _triangleIndices
            // null.
            if (positions is null || count <= 0) return;

            // Sentinel values, so the first placed point sets every bound.
            minX = double.MaxValue;
            minY = double.MaxValue;
            _maxX = double.MinValue;
            _maxY = double.MinValue;

            _stackSize = count;
            _xPtrs = doubleAllocator(count, out tempXPtr);
            _yPtrs = doubleAllocator(count, out tempYPtr);
            _triangleIndices = allocator(count, out indexPtr);
            // Scratch arrays. dIndices lists point offsets in X order, dIndices2 in Y order,
            // dIndices3 gives each point's X rank, dIndices5 its Y rank, and dIndices4 is the work
            // area for partitioning. All five are released once the tree is built.
            object tempPosPtr, tempPosPtr2, tempPosPtr3, tempPosPtr4, tempPosPtr5;
            fixed (double* dx = _xPtrs)
            fixed (double* dy = _yPtrs)
            {
                fixed (int* dIndices = allocator(count, out tempPosPtr))
                fixed (int* dIndices2 = allocator(count, out tempPosPtr2))
                fixed (int* dIndices3 = allocator(count, out tempPosPtr3))
                fixed (int* dIndices4 = allocator(count, out tempPosPtr4))
                fixed (int* dIndices5 = allocator(count, out tempPosPtr5))
                {
                    // Reads positions[start..start+count-1], so that range must lie inside the
                    // array.
                    for (var i = 0; i < count; ++i)
                    {
                        var p = positions[i + start];
                        dx[i] = p.X;
                        dy[i] = p.Y;
                    }

                    for (var i = 0; i < count; ++i)
                    {
                        dIndices[i] = dIndices2[i] = dIndices3[i] = dIndices5[i] = i;
                    }

                    // With a single point both identity orders and their inverse maps are already
                    // right, so the sorts and inverse maps are skipped.
                    if (count > 1)
                    {
                        Sort(dx, dIndices, 0, count - 1);
                        for (var i = 0; i < count; i++)
                        {
                            // Inverts the sort permutation into ranks. For example,
                            // dIndices=[2,0,1] gives dIndices3=[1,2,0].
                            dIndices3[dIndices[i]] = i;
                        }

                        Sort(dy, dIndices2, 0, count - 1);
                        for (var i = 0; i < count; i++)
                        {
                            dIndices5[dIndices2[i]] = i;
                        }
                    }

                    // The root goes into heap slot 0 at level 1 and is split on X, with Y as the
                    // secondary axis.
                    PerformTriangulation(0, dx, dIndices, dIndices3, 0, count - 1, dy, dIndices2, dIndices5, dIndices4, 1);
                }
            }

            Release(ref tempPosPtr);
            Release(ref tempPosPtr2);
            Release(ref tempPosPtr3);
            Release(ref tempPosPtr4);
            Release(ref tempPosPtr5);
        }

        /// <summary>
        /// Sizes the buffer to the node count, lets H fill it with the returned number of entries,
        /// and returns a trimmed copy. It returns null when no tree has been built.
        /// </summary>
        public int[] GetTriangulatedIndices(SKE source, HFE state)
        {
            if (_triangleIndices is not null)
            {
                var result = new int[_triangleIndices.Length];
                var count = H(source, result, state);
                var indices = new int[count];
                Array.Copy(result, indices, count);
                return indices;
            }

            return null;
        }

        /// <summary>
        /// The x arrays belong to the current split axis: xRemap holds point offsets sorted along
        /// it within start..end, and xPos gives each point's position in xRemap. The y arrays keep
        /// the other axis sorted over the same range. Each call stores the chosen point at heap
        /// slot index, then recurses into both halves with the axes swapped.
        /// </summary>
        private unsafe void PerformTriangulation(
            int index,
            double* x,
            int* xRemap,
            int* xPos,
            int start,
            int end,
            double* y,
            int* yRemap,
            int* yPos,
            int* tmp,
            int level)
        {
            // Picks the pivot so the left subtree gets the node count of a left-filled complete
            // tree. For count 6: log2=2, full=3, last layer=3, capped at 2, so pivot=start+1+2=3,
            // giving a left part of 3 and a right part of 2. This matches heap slots 1,3,4 and
            // 2,5.
            var count = end - start + 1;
            var pivot = start;

            if (count > 1)
            {
                // Computes floor(log2(count)); for example, count 6 shifts through 6, 3, 1 and
                // yields 2.
                var log2 = -1;
                for (var tmpCount = count; tmpCount > 0; tmpCount >>= 1) ++log2;

                var firstTreeElementSize = 1 << log2;
                var fullTreeElementSize = firstTreeElementSize - 1;
                var elementCountInLastLayer = count - fullTreeElementSize;
                var subElementSize = firstTreeElementSize >> 1;
                var subTreeElementSize = subElementSize - 1;
                var elementCountInLast = elementCountInLastLayer < subElementSize ? elementCountInLastLayer : subElementSize;

                pivot += subTreeElementSize + elementCountInLast;
            }

            var pointIndex = xRemap[pivot];
            _triangleIndices[index] = pointIndex;
            if (level > _maxStackIndex) _maxStackIndex = level;

            // Every point is placed exactly once, so after the whole build these bounds cover all
            // points.
            var v1 = _xPtrs[pointIndex];
            if (v1 < minX) minX = v1;
            if (v1 > _maxX) _maxX = v1;

            var v2 = _yPtrs[pointIndex];
            if (v2 < minY) minY = v2;
            if (v2 > _maxY) _maxY = v2;

            // Split the items of the other axis into the left and right part, keeping their order
            var tmpPtr = tmp + start;
            var py = yRemap + start;
            var left = start;
            var right = pivot + 1;
            var tmpPyCurr = py;
            var tmpPyEnd = yRemap + end;

            // Sorts each point of the other axis by its rank on the split axis, keeping its order.
            // The pivot point (rank == pivot) goes to neither part. yPos is rewritten to the new
            // positions because the child calls split on this axis and read these ranks.
            while (tmpPyCurr <= tmpPyEnd)
            {
                var pos = *tmpPyCurr++;
                var xp = xPos[pos];

                if (xp < pivot)
                {
                    tmp[left] = pos;
                    yPos[pos] = left;
                    left++;
                }
                else if (xp > pivot)
                {
                    tmp[right] = pos;
                    yPos[pos] = right;
                    right++;
                }
            }

            // Copy back the temps
            while (py <= tmpPyEnd) *py++ = *tmpPtr++;

            // Child slots follow the same heap rule that CollectIndices walks.
            var ei = index * 2 + 1;
            var si = ei + 1;

            // The other axis becomes the split axis. Its range start..pivot-1 now holds exactly
            // the points left of the pivot, still sorted.
            if (pivot > start)
            {
                PerformTriangulation(
                    ei,
                    y, yRemap, yPos,
                    start, pivot - 1,
                    x, xRemap, xPos, tmp,
                    level + 1);
            }

            if (pivot < end)
            {
                PerformTriangulation(
                    si,
                    y, yRemap, yPos,
                    pivot + 1, end,
                    x, xRemap, xPos, tmp,
                    level + 1);
            }
        }

        /// <summary>
        /// Walks the heap-ordered tree depth-first from root with an explicit stack, appending
        /// indices[node] at resultCount. The left child is pushed before the right, so the right
        /// subtree is visited first. Children at or beyond _stackSize do not exist.
        /// </summary>
        private unsafe void CollectIndices(int root, int[] result, ref int resultCount, int* indices, int* stack)
        {
            *stack = root;
            var stackCount = 1;
            var size = _stackSize;
            while (stackCount > 0)
            {
                var node = stack[--stackCount];
                result[resultCount++] = indices[node];
                var child = node * 2 + 1;
                if (child < size)
                {
                    stack[stackCount++] = child;
                    var sibling = child + 1;
                    if (sibling < size)
                    {
                        stack[stackCount++] = sibling;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the token after releasing it, so a second call for the same field does nothing.
        /// </summary>
        void Release(ref object state)
        {
            if (state is not null)
            {
                arrayPool(state);
                state = null;
            }
        }
        void ReleaseDoubles(ref object state)
        {
            if (state is not null)
            {
                doubleArrayPool(state);
                state = null;
            }
        }

        /// <summary>
        /// The context token lets a pool recognise the array it handed out when the array comes
        /// back.
        /// </summary>
        public delegate int[] IntArrayAllocator(int size, out object context);
        public delegate void ArrayRelease(object context);
        public delegate double[] DoubleArrayAllocator(int size, out object context);
    }
    /// <summary>
    /// Stores the given array references as they are, without copying.
    /// </summary>
    internal sealed class TriangulationOutput
    {
        public readonly int[] Triangles;
        public readonly int[] Real2GeneratedMap;
        public readonly int[] Generated2RealMap;
        public readonly int StackSize;
        public TriangulationOutput(int stackSize, int[] triangles, int[] real2GeneratedMap, int[] generated2RealMap)
        {
            StackSize = stackSize;
            Triangles = triangles;
            Real2GeneratedMap = real2GeneratedMap;
            Generated2RealMap = generated2RealMap;
        }
    }
    internal abstract class ColorConversionStateCacheSlot<T> : StageStateDetail
    {
        // Need to get a series of info from the updater class
        protected readonly Converter<T>[] converters;
        /// <summary>
        /// One float block per updater block. Each converter writes into its own block, starting at
        /// its DestinationOffset.
        /// </summary>
        private readonly float[] channelData;

        protected ColorConversionStateCacheSlot(ColorConversionConfigUpdater<T> updater, object key)
            : base(key)
        {
            var converterList = new List<Converter<T>>();
            foreach (var mapping in updater.GetMappings())
            {
                // The destination offset is the block's start in channelData. For example, BlockId
                // 2 with ChannelBlockSize 4 gives offset 8.
                var converter = new Converter<T>(mapping.Converter, mapping.ChannelIds.ToArray(), mapping.BlockId * updater.ChannelBlockSize);
                converterList.Add(converter);
            }

            this.converters = converterList.ToArray();
            channelData = new float[updater.BlockCount * updater.ChannelBlockSize];
        }

        public float[] ChannelData => channelData;

        /// <summary>
        /// Converts only the converters that received at least one input value, and returns true if
        /// any converter ran. Empty input returns false and leaves ChannelData unchanged.
        /// </summary>
        public bool Convert(T[] input)
        {
            var inputLength = input.Length;
            if (inputLength > 0)
            {
                var numUpdated = 0;
                for (var i = 0; i < converters.Length; ++i)
                {
                    var converter = converters[i];
                    var channelIdsIn = converter.ChannelIds;
                    var numIds = channelIdsIn.Length;
                    var updated = false;
                    for (var j = 0; j < numIds; ++j)
                    {
                        var chId = channelIdsIn[j];
                        // Channel IDs at or beyond the input length keep their previous
                        // SourceValues, either from an earlier call or the default of T.
                        if (chId < inputLength)
                        {
                            converter.SourceValues[j] = input[chId];
                            updated = true;
                        }
                    }

                    if (updated)
                    {
                        // Maps numIds source values into ChannelData at the converter's block
                        // offset. Blocks of converters that were skipped keep their earlier
                        // contents.
                        converter.Mapper.Convert(converter.SourceValues, 0, ChannelData, converter.DestinationOffset, numIds);
                        ++numUpdated;
                    }
                }

                return numUpdated > 0;
            }

            return false;
        }
    }
    /// <summary>
    /// Pairs a mapper with the input channel IDs it reads. SourceValues is a per-converter buffer,
    /// one entry per ID, reused on every Convert call.
    /// </summary>
    internal sealed class Converter<T>
    {
        public readonly int[] ChannelIds;
        public readonly Torverex.OldRenderEngine.Rendering.Data.IConverter<T> Mapper;
        public readonly int DestinationOffset;
        public readonly T[] SourceValues;
        public Converter(Torverex.OldRenderEngine.Rendering.Data.IConverter<T> mapper, int[] channelIds, int destinationOffset)
        {
            Mapper = mapper;
            ChannelIds = channelIds;
            SourceValues = new T[channelIds.Length];
            DestinationOffset = destinationOffset;
        }
    }

    /// <summary>
    /// Holds one universe slot per port of the interface; a slot is null until SetUniverse fills
    /// it.
    /// </summary>
    internal sealed class GroupDestination
    {
        private readonly DmxDispatcher _parent;
        private readonly IDmxInterface _interface;
        private readonly DmxOutputUniverse[] _universes;

        internal GroupDestination(DmxDispatcher parent, IDmxInterface @interface)
        {
            _parent = parent;
            _interface = @interface;
            _universes = new DmxOutputUniverse[@interface.NumPorts];
        }

        public IDmxInterface Interface => _interface;

        internal DmxOutputUniverse[] Universes => _universes;

        /// <summary>
        /// Indices outside the port range are ignored silently. Valid ones are forwarded to the
        /// parent's M with this group.
        /// </summary>
        public void SendImmediateUpdate(int index, DmxOutputUniverse universe)
        {
            if (0 <= index && index < Universes.Length)
            {
                _parent.M(this, index, universe);
            }
        }

        public void SendImmediateUpdateUsingCurrentValue(int index)
        {
            if (0 <= index && index < Universes.Length)
            {
                _parent.M(this, index);
            }
        }

        /// <summary>
        /// Forwards every port index, including ports whose universe slot is null.
        /// </summary>
        public void SendImmediateUpdateUsingCurrentValues()
        {
            for (var i = 0; i < Universes.Length; ++i)
            {
                _parent.M(this, i);
            }
        }

        /// <summary>
        /// Unlike the send methods, this has no range check, so a bad index throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal void SetUniverse(int index, DmxOutputUniverse universe)
        {
            Universes[index] = universe;
        }

        internal void ClearUniverse(int index)
        {
            Universes[index] = null;
        }
    }
    /// <summary>
    /// Runs once per frame: it optionally blanks the buffers, schedules every interface that has
    /// ports, finalizes them all, and then advances the frame counter.
    /// </summary>
    internal sealed class Scheduler
    {
        private readonly IDmxInterface[] _interfaces;
        private readonly int[][] _indices;
        private uint _frameId;
        /// <summary>
        /// The protection service is resolved once, when the scheduler is created.
        /// </summary>
        private readonly IProtectionService _protection = IoC.Get<IProtectionService>();
        internal Scheduler(IDmxInterface[] interfaces, int[][] indices)
        {
            _indices = indices;
            _interfaces = interfaces;
            _frameId = 0;
        }

        /// <summary>
        /// Shared empty array, passed instead of the start bytes when the frame has none.
        /// </summary>
        private static readonly byte[] copyArray = new byte[0];
        public void Update(FrameUpdateData frame, long timestamp)
        {
            var buffers = frame.Buffers;
            // Clear the data to be sent to the interfaces when the license level is too low
            if (buffers is not null && (int)_protection.LicenseLevel < 17)
            {
                // Clears the frame's own arrays in place, so the interfaces receive zeros for this
                // frame.
                for (var i = 0; i < buffers.Length; ++i)
                {
                    if (buffers[i] is not null) Array.Clear(buffers[i], 0, buffers[i].Length);
                }
            }

            for (var i = 0; i < _interfaces.Length; ++i)
            {
                var intf = _interfaces[i];
                // Interfaces without ports are skipped both here and in FinalizeUpdates.
                if (intf.NumPorts > 0)
                {
                    // _indices is parallel to _interfaces; entry i is passed only to interface i.
                    intf.ScheduleUpdate(buffers, frame.StartBytes ?? copyArray, timestamp, _frameId, _indices[i]);
                }
            }

            // Finalization runs after every interface is scheduled and uses the same _frameId,
            // because the counter is only advanced afterwards.
            FinalizeUpdates(timestamp);

            // uint arithmetic is unchecked by default, so the counter wraps to 0 after its maximum
            // value.
            ++_frameId;
        }

        /// <summary>
        /// Sends the same index to every interface.
        /// </summary>
        public void TakeScreenshot(int interfaceIndex)
        {
            for (var i = 0; i < _interfaces.Length; ++i)
            {
                _interfaces[i].TakeScreenshot(interfaceIndex);
            }
        }

        private void FinalizeUpdates(long timestamp)
        {
            for (var i = 0; i < _interfaces.Length; ++i)
            {
                var intf = _interfaces[i];
                if (intf.NumPorts > 0)
                {
                    intf.FinalizeUpdates(timestamp, _frameId);
                }
            }
        }
    }
    internal sealed class DmxProtocolUpdateData : KFE, IFE
    {
        private readonly Guid _universeId;
        private readonly byte _startByte;
        private readonly byte[] _dmxChannels;
        public DmxProtocolUpdateData(Guid universeId, byte[] dmxChannels, byte startByte = 0)
        {
            _universeId = universeId;
            _startByte = startByte;
            _dmxChannels = dmxChannels;
        }
        public Guid UniverseId => _universeId;
        public byte StartByte => _startByte;
        public byte[] DmxChannels => _dmxChannels;

        /// <summary>
        /// Copies as many channels as both arrays can hold and always overwrites startByte. For
        /// example, 512 channels into a 256-byte buffer copies 256 bytes. Bytes past the copied
        /// range are left as they were. A null destination returns without changing startByte.
        /// </summary>
        public void MergeToDestination(ref byte[] dmxData, ref byte startByte)
        {
            if (dmxData is null) return;
            var numBytes = DmxChannels.Length < dmxData.Length ? DmxChannels.Length : dmxData.Length;
            startByte = StartByte;
            Buffer.BlockCopy(DmxChannels, 0, dmxData, 0, numBytes);
        }
    }
    /// <summary>
    /// Stores one pending update per universe ID. A later Send for the same ID replaces the earlier
    /// one.
    /// </summary>
    internal sealed class UniversesDmxOutputProtocol : IDisposable
    {
        private readonly Dictionary<Guid, IFE> _dataByUniverseId;
        private readonly object _syncRoot = new object();
        public UniversesDmxOutputProtocol()
        {
            _dataByUniverseId = new Dictionary<Guid, IFE>();
        }
        public void Dispose()
        {
        }
        /// <summary>
        /// Reads the count under the same lock that Send, TryGet and Forget use.
        /// </summary>
        public int NumDmxProtocolUpdates { get { if (_dataByUniverseId is not null) lock (_syncRoot) { return _dataByUniverseId.Count; } else return 0; } }

        public void Send(IFE updateData)
        {
            // Null updates are dropped before the lock is taken.
            if (updateData is null) return;
            lock (_syncRoot)
            {
                _dataByUniverseId[updateData.UniverseId] = updateData;
            }
        }

        public bool TryGet(Guid key, out IFE result)
        {
            lock (_syncRoot)
            {
                return _dataByUniverseId.TryGetValue(key, out result);
            }
        }

        public void Forget(Guid key)
        {
            lock (_syncRoot)
            {
                _dataByUniverseId.Remove(key);
            }
        }
    }
    /// <summary>
    /// Cached under the shared KeyMediaState key. It pairs the channel renderers with the universes
    /// used to size frame buffers.
    /// </summary>
    internal sealed class MediaStateCacheSlot : StageStateDetail
    {
        public static readonly object KeyMediaState = new object();
        private readonly Torverex.OldRenderEngine.Dmx.ChannelDataRenderer[] _dmxRenderers;
        private readonly DmxOutputUniverse[] _universes;
        public MediaStateCacheSlot(Torverex.OldRenderEngine.Dmx.ChannelDataRenderer[] dmxRenderers, DmxOutputUniverse[] universes)
        : base(KeyMediaState)
        {
            _dmxRenderers = dmxRenderers;
            _universes = universes;
        }

        public DmxOutputUniverse[] Universes => _universes;

        /// <summary>
        /// Calls H on each renderer in array order, with the same state and frame data.
        /// </summary>
        public void Render(FrameUpdateData buffers, StageState state)
        {
            for (var i = 0; i < _dmxRenderers.Length; ++i)
            {
                _dmxRenderers[i].H(state, buffers);
            }
        }
    }
    /// <summary>
    /// Holds three parallel arrays of equal length; entry k describes one channel location.
    /// </summary>
    internal sealed class UniverseDeserializer
    {
        private readonly IDmxDataRenderer _renderer;
        private readonly int[] _channels;
        private readonly int[] _dmxBaseAddresses;
        private readonly int[] _dmxChannelOffsets;
        public UniverseDeserializer(IDmxDataRenderer renderer, int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets)
        {
            _renderer = renderer;
            _channels = channels;
            _dmxBaseAddresses = dmxBaseAddresses;
            _dmxChannelOffsets = dmxChannelOffsets;
        }
        public IDmxDataRenderer Renderer => _renderer;
        public int[] Channels => _channels;
        public int[] DmxBaseAddresses => _dmxBaseAddresses;
        public int[] DmxChannelOffsets => _dmxChannelOffsets;
    }
    internal sealed class FrameUpdateData : StageStateDetail
    {
        public static readonly object KeyUpdateData = new object();
        private readonly byte[][] _buffers;
        private readonly byte[] _startBytes;
        private readonly Guid[] _universeIds;
        public FrameUpdateData(MediaStateCacheSlot mediaStateCacheSlot)
            : base(KeyUpdateData)
        {
            var universes = mediaStateCacheSlot.Universes;
            var numUniverses = universes.Length;
            // With no universes, all three arrays stay null; Reset and Scheduler.Update both check
            // for null buffers.
            if (numUniverses > 0)
            {
                _buffers = new byte[numUniverses][];
                _startBytes = new byte[numUniverses];
                _universeIds = new Guid[numUniverses];
                for (var i = 0; i < numUniverses; ++i)
                {
                    // Each buffer's length matches its universe's length, and the start bytes
                    // begin at 0.
                    Buffers[i] = new byte[universes[i].Length];
                    StartBytes[i] = 0;
                    UniverseIds[i] = universes[i].Id;
                }
            }
        }

        public byte[][] Buffers => _buffers;

        public byte[] StartBytes => _startBytes;

        public Guid[] UniverseIds => _universeIds;

        /// <summary>
        /// Zeros every buffer and start byte but keeps the arrays, so their references stay valid
        /// across frames.
        /// </summary>
        public void Reset()
        {
            if (Buffers is not null)
            {
                for (var i = 0; i < Buffers.Length; ++i)
                {
                    var buffer = Buffers[i];
                    Array.Clear(buffer, 0, buffer.Length);
                    StartBytes[i] = 0;
                }
            }
        }
    }
    internal sealed class Location : IComparable<Location>
    {
        private readonly int _channel;
        private readonly int _baseAddress;
        private readonly int _channelOffset;
        public Location(int channel, int baseAddress, int channelOffset)
        {
            _channel = channel;
            _baseAddress = baseAddress;
            _channelOffset = channelOffset;
        }
        public int Channel => _channel;
        public int BaseAddress => _baseAddress;
        public int ChannelOffset => _channelOffset;
        /// <summary>
        /// Returns a negative, zero or positive difference. A null other throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(Location other)
        {
            // Sorted by base address, then channel, then channel offset, matching the fields
            // Equals compares.
            var diff = BaseAddress - other.BaseAddress;
            if (diff != 0) return diff;

            diff = Channel - other.Channel;
            if (diff != 0) return diff;

            return ChannelOffset - other.ChannelOffset;
        }

        /// <summary>
        /// Two nulls count as equal; a null and a non-null do not.
        /// </summary>
        public static bool Equals(Location left, Location right)
        {
            if (left is null && right is null) return true;
            if (left is null) return false;
            if (right is null) return false;
            return left.Channel == right.Channel && left.BaseAddress == right.BaseAddress && left.ChannelOffset == right.ChannelOffset;
        }

        public static bool NotEquals(Location left, Location right)
        {
            if (left is null && right is null) return false;
            if (left is null) return true;
            if (right is null) return true;
            return left.Channel != right.Channel || left.BaseAddress != right.BaseAddress || left.ChannelOffset != right.ChannelOffset;
        }

        /// <summary>
        /// When obj is a non-null Location, the fields are compared. Otherwise reference equality
        /// applies, which is false because this is never null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Location;
            if (NotEquals(other, null))
            {
                return Equals(this, other);
            }
            return ReferenceEquals(this, obj);
        }

        public bool Equals(Location other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// Uses only fields that Equals compares, so equal locations always produce equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode()
        {
            return (Channel << 11) & BaseAddress;
        }
    }
    internal sealed class UniverseRouter
    {
        private readonly DmxOutputUniverse _universe;
        private readonly IDmxDataRenderer _renderer;
        /// <summary>
        /// All registered locations, duplicates included; the list is sorted only when SortIfNeeded
        /// runs.
        /// </summary>
        private volatile List<Location> _allChannelData = new List<Location>();
        /// <summary>
        /// false means the list must be sorted before use, and true means it is already sorted. It
        /// starts true because the list starts empty.
        /// </summary>
        private volatile bool _sortNeeded = true;
        private volatile bool _needsToRenewDeserializers = false;
        private volatile UniverseDeserializer _cachedDeserializer;
        public UniverseRouter(DmxOutputUniverse universe, IDmxDataRenderer renderer)
        {
            _renderer = renderer;
            _universe = universe;
        }

        public IDmxDataRenderer Renderer => _renderer;

        /// <summary>
        /// Appends one location per index without checking for duplicates. baseAddresses and
        /// channelOffsets must be at least as long as channels.
        /// </summary>
        public void Add(int[] channels, int[] baseAddresses, int[] channelOffsets)
        {
            for (var i = 0; i < channels.Length; ++i)
            {
                var channelData = new Location(channels[i], baseAddresses[i], channelOffsets[i]);
                _allChannelData.Add(channelData);
            }

            _sortNeeded = false;
            SignalDirty();
        }

        /// <summary>
        /// Marks the cache dirty only when something was actually removed, and reports whether it
        /// was.
        /// </summary>
        public bool Clear()
        {
            if (_allChannelData.Count > 0)
            {
                _allChannelData.Clear();
                SignalDirty();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes one stored entry for each requested location by walking both sorted lists
        /// together. Requests with no matching entry are ignored.
        /// </summary>
        public void Remove(int[] channels, int[] baseAddresses, int[] channelOffsets)
        {
            var numInputs = channels.Length;

            if (numInputs > 0)
            {
                var toBeRemoved = new List<Location>(numInputs);

                for (var i = 0; i < numInputs; ++i)
                {
                    toBeRemoved.Add(new Location(channels[i], baseAddresses[i], channelOffsets[i]));
                }

                toBeRemoved.Sort();

                SortIfNeeded();

                var numChannelData = _allChannelData.Count;
                var newChannelData = new List<Location>(numChannelData);
                var channelDataListIndex = 0;

                var removeIndex = 0;
                // Holds the smallest removal request not yet matched; removeIndex already points
                // past it.
                var removeItem = toBeRemoved[removeIndex++];

                while (channelDataListIndex < numChannelData)
                {
                    var channelData = _allChannelData[channelDataListIndex++];
                    while (removeIndex < numInputs && removeItem.CompareTo(channelData) < 0) removeItem = toBeRemoved[removeIndex++];
                    // The inner loop has skipped requests smaller than channelData, so a mismatch
                    // here means the request is larger and channelData is kept.
                    var match = Location.Equals(channelData, removeItem);

                    if (match)
                    {
                        // Once the last request is used up, the loop stops and the rest is copied
                        // unchanged. For [A,B,C] minus [B], A is kept, B is dropped, and C is
                        // copied here.
                        if (removeIndex >= numInputs) break;

                        removeItem = toBeRemoved[removeIndex++];
                    }
                    else
                    {
                        newChannelData.Add(channelData);
                    }
                }

                while (channelDataListIndex < numChannelData)
                {
                    newChannelData.Add(_allChannelData[channelDataListIndex++]);
                }

                // The list is replaced and the cache invalidated only when at least one entry was
                // dropped.
                if (newChannelData.Count != numChannelData)
                {
                    _allChannelData = newChannelData;
                    SignalDirty();
                }
            }
        }


        /// <summary>
        /// Rebuilds the deserializer only after a change, in sorted location order. It returns the
        /// cached one otherwise, or null when no location fits.
        /// </summary>
        public UniverseDeserializer GetDeserializer()
        {
            if (_needsToRenewDeserializers)
            {
                SortIfNeeded();

                var channelMappings = _allChannelData.Count;
                var outputChannels = new List<int>(channelMappings);
                var outputBaseAddresses = new List<int>(channelMappings);
                var outputChannelOffsets = new List<int>(channelMappings);

                var universeLength = _universe.Length;

                var rendererFootPrint = Renderer.FootPrint;
                for (var i = 0; i < _allChannelData.Count; ++i)
                {
                    var channelData = _allChannelData[i];
                    var baseAddr = channelData.BaseAddress;

                    // Keeps only locations whose whole renderer footprint fits in the universe.
                    // With length 512 and footprint 3, base address 509 is kept and 510 is
                    // dropped.
                    if (baseAddr + rendererFootPrint <= universeLength)
                    {
                        outputChannels.Add(channelData.Channel);
                        outputBaseAddresses.Add(baseAddr);
                        outputChannelOffsets.Add(channelData.ChannelOffset);
                    }
                }

                _cachedDeserializer = (outputChannels.Count > 0)
                ? new UniverseDeserializer(Renderer, outputChannels.ToArray(), outputBaseAddresses.ToArray(), outputChannelOffsets.ToArray())
                : null;
                _needsToRenewDeserializers = false;
            }

            return _cachedDeserializer;
        }

        /// <summary>
        /// Drops the cached deserializer at once, so the next GetDeserializer call rebuilds it.
        /// </summary>
        internal void SignalDirty()
        {
            _cachedDeserializer = null;
            _needsToRenewDeserializers = true;
        }

        /// <summary>
        /// Sorts using Location.CompareTo, then records that the list is sorted.
        /// </summary>
        private void SortIfNeeded()
        {
            if (!_sortNeeded)
            {
                _allChannelData.Sort();
                _sortNeeded = true;
            }
        }
    }
    internal sealed class ChannelsValuesDmxDataRenderer<T> : ChannelDataRenderer
    {
        public object CacheKey;
        public ChannelsValuesDmxDataRenderer(IList<DmxOutputUniverse> universes, object cacheKey, DeviceFunctionClass fixtureClass) : base(fixtureClass, universes)
        {
            CacheKey = cacheKey;
        }

        /// <summary>
        /// Returns null when the state has no detail under CacheKey, or when that detail holds a
        /// different value type.
        /// </summary>
        protected override object GetChannelValues(StageState state)
        {
            return (state.FindDetail(CacheKey) as ChannelsValues<T>)?.Values;
        }
    }

    internal sealed class ProPhotoColorDmxDataRenderer : ChannelDataRenderer
    {
        public object CacheKey;
        public ProPhotoColorDmxDataRenderer(IList<DmxOutputUniverse> universes, object cacheKey) : base(RgbFaderFuncSpec.Class, universes)
        {
            CacheKey = cacheKey;
        }

        protected override object GetChannelValues(StageState state)
        {
            if (state.FindDetail(CacheKey) is ChannelsValues<ProPhotoColor> channelValues)
            {
                var values = channelValues.Values;
                // Returns the converted floats only when the ProPhoto slot is present and at least
                // one converter wrote to it. Otherwise it falls through to null.
                if (state.FindDetail(ProPhotoColorStateCacheSlot.KeyProPhotoColor) is ProPhotoColorStateCacheSlot slot && values is not null && slot.Convert(values))
                {
                    return slot.ChannelData;
                }
            }

            return null;
        }
    }
    internal sealed class HdrIntensityDmxDataRenderer : ChannelDataRenderer
    {
        public object CacheKey;
        public HdrIntensityDmxDataRenderer(IList<DmxOutputUniverse> universes, object cacheKey) : base(IntensityFaderFuncSpec.Class, universes)
        {
            CacheKey = cacheKey;
        }

        /// <summary>
        /// Returns null when there is no HdrIntensity values detail under CacheKey.
        /// </summary>
        protected override object GetChannelValues(StageState state)
        {
            return (state.FindDetail(CacheKey) as ChannelsValues<HdrIntensity>)?.Values;
        }
    }
    /// <summary>
    /// Conversion slot stored and looked up under its own static key.
    /// </summary>
    internal sealed class ProPhotoColorStateCacheSlot : ColorConversionStateCacheSlot<ProPhotoColor>
    {
        public static readonly object KeyProPhotoColor = new object();
        public ProPhotoColorStateCacheSlot(ColorConversionConfigUpdater<ProPhotoColor> updater) : base(updater, KeyProPhotoColor)
        {
        }
    }
    internal sealed class RgbwColorStateCacheSlot : ColorConversionStateCacheSlot<RgbwColor>
    {
        public static readonly object KeyRgbwColor = new object();
        public RgbwColorStateCacheSlot(ColorConversionConfigUpdater<RgbwColor> updater) : base(updater, KeyRgbwColor)
        {
        }
    }
    internal sealed class ChannelTypeDeviceFunctionChannelDescriptor : DeviceFunctionChannelDescriptor
    {
        private static readonly Dictionary<ChannelType, ChannelTypeDeviceFunctionChannelDescriptor> _instances = new Dictionary<ChannelType, ChannelTypeDeviceFunctionChannelDescriptor>();
        private readonly ChannelType _channelType;
        private ChannelTypeDeviceFunctionChannelDescriptor(ChannelType channelType) { _channelType = channelType; }
        public ChannelType ChannelType => _channelType;
        /// <summary>
        /// Looks up the shared instance for a channel type and creates one on first request.
        /// Repeated calls with the same type return the same object.
        /// </summary>
        public static ChannelTypeDeviceFunctionChannelDescriptor GetInstance(ChannelType channelType)
        {
            if (!_instances.TryGetValue(channelType, out var channelTypeDeviceFunctionChannelDescriptor))
            {
                channelTypeDeviceFunctionChannelDescriptor = new ChannelTypeDeviceFunctionChannelDescriptor(channelType);
                _instances.Add(channelType, channelTypeDeviceFunctionChannelDescriptor);
            }

            return channelTypeDeviceFunctionChannelDescriptor;
        }
    }
    internal static class States
    {
        /// <summary>
        /// Shared device function type; every use refers to this single instance.
        /// </summary>
        public static readonly DeviceFunctionType StateByte = new DeviceFunctionType("State Byte", Torverex.OldRenderEngine.Rendering.Faders.ByteFaderFuncSpec.Class, DmxSlaveBusInterface.Type, null, null);
    }
}
