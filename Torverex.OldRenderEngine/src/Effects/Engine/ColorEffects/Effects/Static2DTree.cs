using System;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    /// <summary>
    /// Represents a kd-tree specialized for Vector2D values.
    /// Splits euclidean plane recursively on x and y axes per level.
    /// Created tree considered as read-only and no modification allowed on the tree.
    /// </summary>
    internal partial class Static2DTree
    {
        /// <summary>
        /// Allocators and deallocators are paired by context: whatever context an allocator returns
        /// through its out parameter is later handed to the matching deallocator, unless it is
        /// null.
        /// </summary>
        private readonly IntAllocator _intAllocator;
        private readonly DoubleAllocator _doubleAllocator;
        private readonly Deallocator _intDeallocator;
        private readonly Deallocator _doubleDeallocator;

        private int _count;
        private double[] _xCoords;
        private double[] _yCoords;
        private int[] _pointsIndex;
        private object _xContext;
        private object _yContext;
        private object _pointIndexContext;
        private double _minX;
        private double _maxX;
        private double _minY;
        private double _maxY;
        private int _maxLevel;

        /// <summary>
        /// Default allocator that uses the managed heap; it returns a null context, so
        /// DeallocateInt never calls the deallocator for these arrays.
        /// </summary>
        private static int[] IntArrayAllocator(int size, out object context)
        {
            context = null;
            return new int[size];
        }

        private static double[] DoubleArrayAllocator(int size, out object context)
        {
            context = null;
            return new double[size];
        }

        private static void GcDeallocator(object context){ }

        /// <summary>
        /// Sorts the slice index[start..stop] in place, with stop inclusive, so that
        /// coords[index[i]] ascends; the coords array itself is never moved.
        /// </summary>
        private unsafe static void SortCoordinates(double* coords, int* index, int start, int stop)
        {
            int top, item;
            double coordinate;

            // Definition of "small list"
            const int threshold = 32;

            // If list is small use insertion sort, otherwise use quick sort
            if (stop - start < threshold)
            {
                while (start < stop)
                {
                    // Insert first item into sorted part
                    top = start;
                    item = index[start];
                    coordinate = coords[item];

                    // Sort
                    for (int lower = start; lower < stop; lower++)
                    {
                        int between = index[lower + 1];
                        double betweenCoordinate = coords[between];

                        if (coordinate > betweenCoordinate)
                        {
                            index[lower + 1] = item;
                            index[lower] = between;
                            top = lower;
                        }
                        else
                        {
                            item = between;
                            coordinate = betweenCoordinate;
                        }
                    }

                    // Next
                    stop = top;
                }

                return;
            }

            int left = start;
            int right = stop;
            // The pivot is taken from the middle of the slice, so input that is already sorted
            // does not degrade to quadratic depth.
            double splitter = coords[index[(start + stop) >> 1]];

            // Partition
            while (left < right)
            {
                while (coords[index[left]] < splitter)
                    left++;
                while (coords[index[right]] > splitter)
                    right--;
                // Items equal to the splitter are swapped and both cursors step past them, so runs
                // of duplicate coordinates still split and the recursion ends.
                if (left <= right)
                {
                    int temp = index[left];
                    index[left++] = index[right];
                    index[right--] = temp;
                }
            }

            // Recursion
            if (start < right)
                SortCoordinates(coords, index, start, right);
            if (left < stop)
                SortCoordinates(coords, index, left, stop);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Static2DTree"/>.
        /// </summary>
        public Static2DTree()
        {
            _intAllocator = IntArrayAllocator;
            _intDeallocator = GcDeallocator;
            _doubleAllocator = DoubleArrayAllocator;
            _doubleDeallocator = GcDeallocator;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Static2DTree"/> with given points array.
        /// </summary>
        public Static2DTree(Vector2D[] points)
        {
            _intAllocator = IntArrayAllocator;
            _intDeallocator = GcDeallocator;
            _doubleAllocator = DoubleArrayAllocator;
            _doubleDeallocator = GcDeallocator;

            // A null points array throws here on points.Length before CreateTree can run its null
            // check.
            CreateTree(points, 0, points.Length);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Static2DTree"/> with given points array.
        /// </summary>
        public Static2DTree(Vector2D[] points, int index, int count)
        {
            _intAllocator = IntArrayAllocator;
            _intDeallocator = GcDeallocator;
            _doubleAllocator = DoubleArrayAllocator;
            _doubleDeallocator = GcDeallocator;

            CreateTree(points, index, count);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Static2DTree"/> with given points array and memory allocators.
        /// </summary>
        public Static2DTree(Vector2D[] points, int index, int count, IntAllocator intAllocator, Deallocator intDeallocator, DoubleAllocator doubleAllocator, Deallocator doubleDeallocator)
        {
            _intAllocator = intAllocator;
            _intDeallocator = intDeallocator;
            _doubleAllocator = doubleAllocator;
            _doubleDeallocator = doubleDeallocator;

            CreateTree(points, index, count);
        }

        /// <summary>
        /// Clears the tree and allocated memory.
        /// </summary>
        public void Clear()
        {
            // Free context objects
            DeallocateDouble(ref _xContext);
            DeallocateDouble(ref _yContext);
            DeallocateInt(ref _pointIndexContext);

            // Detach arrays
            _xCoords = null;
            _yCoords = null;
            _pointsIndex = null;

            // Reset fields
            _minX = 0d;
            _maxX = 0d;
            _minY = 0d;
            _maxY = 0d;
            _maxLevel = 0;
            _count = 0;
        }

        /// <summary>
        /// Creates a new <see cref="RangeSearchContext"/> instance.
        /// </summary>
        public RangeSearchContext CreateSearchContext()
        {
            // The context is sized by the depth of the current tree, so rebuilding the tree with
            // more points calls for a new context.
            return new RangeSearchContext(_maxLevel);
        }

        /// <summary>
        /// Creates tree with given points array.
        /// </summary>
        public unsafe void CreateTree(Vector2D[] points, int index, int count)
        {
            // Clear old tree
            Clear();
            if (points == null || count <= 0)
            {
                return;
            }

            // Initialize arrays and fields
            _minX = _minY = double.MaxValue;
            _maxX = _maxY = double.MinValue;
            _count = count;
            _xCoords = _doubleAllocator(count, out _xContext);
            _yCoords = _doubleAllocator(count, out _yContext);
            _pointsIndex = _intAllocator(count, out _pointIndexContext);

            object xCoordIndexContext, yCoordIndexContext, xCoordIndexOfContext, yCoordIndexOfContext, tempContext;
            fixed (double* coords = _xCoords)
            fixed (double* otherCoords = _yCoords)
            fixed (int* coordIndex = _intAllocator(count, out xCoordIndexContext))
            fixed (int* otherIndex = _intAllocator(count, out yCoordIndexContext))
            fixed (int* xIndexOf = _intAllocator(count, out xCoordIndexOfContext))
            fixed (int* yIndexOf = _intAllocator(count, out yCoordIndexOfContext))
            fixed (int* temp = _intAllocator(count, out tempContext))
            {
                // Copy source points
                for (int i = 0; i < count; i++)
                {
                    // Points are copied from points[index .. index+count-1]; the indexes kept in
                    // the tree are offsets into this slice, not into the caller's array.
                    Vector2D point = points[i + index];
                    coords[i] = point.X;
                    otherCoords[i] = point.Y;
                }

                // Initialize indexes
                for (int i = 0; i < count; i++)
                {
                    coordIndex[i] = i;
                    otherIndex[i] = i;
                    xIndexOf[i] = i;
                    yIndexOf[i] = i;
                }

                // Sort coordinates
                if (count > 1)
                {
                    SortCoordinates(coords, coordIndex, 0, count - 1);
                    for (int i = 0; i < count; i++)
                    {
                        xIndexOf[coordIndex[i]] = i;
                    }
                    SortCoordinates(otherCoords, otherIndex, 0, count - 1);
                    for (int i = 0; i < count; i++)
                    {
                        yIndexOf[otherIndex[i]] = i;
                    }
                }

                // Inner method takes points and coordinate indexes twice for each axes
                CreateSubtree(0, coords, coordIndex, xIndexOf, 0, count - 1, otherCoords, otherIndex, yIndexOf, temp, 1);
            }

            // Deallocate buffers
            DeallocateInt(ref xCoordIndexContext);
            DeallocateInt(ref yCoordIndexContext);
            DeallocateInt(ref xCoordIndexOfContext);
            DeallocateInt(ref yCoordIndexOfContext);
            DeallocateInt(ref tempContext);
        }

        /// <summary>
        /// Finds points inside specified range.
        /// </summary>
        public int[] Find(StableRectangle range, RangeSearchContext context)
        {
            if (_pointsIndex == null) return null;

            // The buffer is sized for every point, since the range could contain all of them; the
            // result is then trimmed to the count found.
            int[] temp = new int[_pointsIndex.Length];
            int count = Find(range, temp, context);
            int[] result = new int[count];
            Array.Copy(temp, result, count);
            return result;
        }

        /// <summary>
        /// Takes index[start..stop], which is sorted on the current axis, and puts its median-like
        /// point at nodeIndex. otherIndex holds the same points sorted on the other axis, and
        /// coordIndexOf gives each point's position in index.
        /// </summary>
        private unsafe void CreateSubtree(int nodeIndex, double* coordinates, int* index, int* coordIndexOf, int start, int stop, double* otherCoordinates, int* otherIndex, int* otherCoordIndexOf, int* temp, int level)
        {
            // Make the middle point the root of the tree
            int count = stop - start + 1;                         // Count of points to add
            int mid = start;

            // mid is chosen so that the subtree is left-complete, which lets it fit the 2i+1/2i+2
            // layout with no gaps. Example with count 6: depth 2, minLevelSize 4, lastLevelSize 3,
            // maxLevelLeftCount 2, so mid = start + 1 + 2 = start + 3. The left subtree gets 3
            // points and the right gets 2.
            if (count > 1)
            {
                int power = count;                                // Find largest power of 2
                int depth = -1;                                   // that fits in count
                while (power > 0)
                {
                    power >>= 1;
                    depth++;
                }
                int minLevelSize = 1 << depth;                    // Segment of full balanced tree
                int minLevelIndex = minLevelSize - 1;
                int lastLevelSize = count - minLevelIndex;        // Count of last level
                int maxLevelLeftCount = minLevelSize >> 1;        // Max last level count of left sub tree
                int maxLevelMinLevelLeft = maxLevelLeftCount - 1; // Remainder number of points are at perfect tree level and will take part of left tree
                mid += maxLevelMinLevelLeft + (lastLevelSize < maxLevelLeftCount ? lastLevelSize : maxLevelLeftCount);
            }

            int mypoint = index[mid];

            // Add point to tree
            _pointsIndex[nodeIndex] = mypoint;

            // Update tree depth
            if (level > _maxLevel)
            {
                _maxLevel = level;
            }

            // Calc axis alligned bounding box
            double x = _xCoords[mypoint];
            if (x < _minX) { _minX = x; }
            if (x > _maxX) { _maxX = x; }
            double y = _yCoords[mypoint];
            if (y < _minY) { _minY = y; }
            if (y > _maxY) { _maxY = y; }

            int* tempIndex = &temp[start];
            int* source = &otherIndex[start];
            int leftTreeIndex = start;
            int rightTreeIndex = mid + 1;
            int* idx = source;
            int* end = &otherIndex[stop];

            // Distribute points for sub trees
            // Left tree takes smaller items and right tree takes greater items
            while (idx <= end)
            {
                int otherItem = *idx++;
                int otherCoordIndex = coordIndexOf[otherItem];

                if (otherCoordIndex < mid)
                {
                    temp[leftTreeIndex] = otherItem;
                    // The ranks are rewritten to the new positions, because the child call reads
                    // this array as its coordIndexOf.
                    otherCoordIndexOf[otherItem] = leftTreeIndex;
                    leftTreeIndex++;
                }
                else if (otherCoordIndex > mid)
                {
                    temp[rightTreeIndex] = otherItem;
                    otherCoordIndexOf[otherItem] = rightTreeIndex;
                    rightTreeIndex++;
                } 
            }

            // Copy temporary array items back into otherIndex
            while (source <= end)
            {
                *source++ = *tempIndex++;
            }

            // Calc child node indices
            int leftNodeIndex = (nodeIndex << 1) + 1;
            int rightNodeIndex = leftNodeIndex + 1;

            // Create left sub tree if any
            if (mid > start)
            {
                CreateSubtree(leftNodeIndex, otherCoordinates, otherIndex, otherCoordIndexOf, start, mid - 1, coordinates, index, coordIndexOf, temp, level + 1);
            }

            // Create right sub tree if any
            if (mid < stop)
            {
                CreateSubtree(rightNodeIndex, otherCoordinates, otherIndex, otherCoordIndexOf, mid + 1, stop, coordinates, index, coordIndexOf, temp, level + 1);
            }
        }

        // Adds subtree into result by depth first search method
        private unsafe void AddSubtree(int root, int[] result, ref int count, int* pointsIndex, int* buffer)
        {
            *buffer = root;
            int index = 1;
            int size = _count;

            while (index > 0)
            {
                // Take next node from buffer
                int node = buffer[--index];
                result[count++] = pointsIndex[node];

                // Store tree index of child points
                int leftNode = (node << 1) + 1;
                // Any node index at or beyond _count has no child, because the layout is complete
                // from the left.
                if (leftNode < size)
                {
                    buffer[index++] = leftNode;
                    int rigthNode = leftNode + 1;
                    if (rigthNode < size)
                    {
                        buffer[index++] = rigthNode;
                    }
                }
            }
        }

        private void DeallocateInt(ref object context)
        {
            if (context != null)
            {
                _intDeallocator(context);
                context = null;
            }
        }

        private void DeallocateDouble(ref object context)
        {
            if (context != null)
            {
                _doubleDeallocator(context);
                context = null;
            }
        }

        /// <summary>
        /// Represents allocator for array memory.
        /// </summary>
        public delegate int[] IntAllocator(int size, out object context);

        /// <summary>
        /// Represents allocator for array memory.
        /// </summary>
        public delegate double[] DoubleAllocator(int size, out object context);

        /// <summary>
        /// Represents deallocator for contexted memory.
        /// </summary>
        public delegate void Deallocator(object context);
    }
}
