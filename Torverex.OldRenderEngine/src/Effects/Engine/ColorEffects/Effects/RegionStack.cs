/*
 * Fixed-capacity stack of rectangle, index and flag frames. The object keeps only the count: Push
 * and Pop write and read through an entry pointer supplied by the caller. It also exposes parents
 * and numbers arrays of maxRegions elements.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed class RegionStack
    {
        internal readonly int[] numbers;
        internal readonly RegionStackEntry[] parents;

        private int regionCount;

        public RegionStack(int maxRegions)
        {
            parents = new RegionStackEntry[maxRegions];
            numbers = new int[maxRegions];
        }

        public bool IsEmpty
        {
            get { return RegionCount == 0; }
        }

        public int RegionCount
        {
            get
            {
                return regionCount;
            }
            private set
            {
                regionCount = value;
            }
        }

        /// <summary>
        /// Resets only the count; stored entries stay in place and are overwritten by later pushes.
        /// </summary>
        public void Clear()
        {
            RegionCount = 0;
        }

        /// <summary>
        /// Writes at position RegionCount and then increments it, so the caller must keep the count
        /// below the size of the block that entries points to.
        /// </summary>
        internal unsafe void Push(ref RegionRect value, int index, bool second, RegionStackEntry* entries)
        {
            var target = &entries[RegionCount++];
            target->rect = value;
            target->index = index;
            target->second = second;
        }

        /// <summary>
        /// Decrements first, so it returns the most recent push; the stack must not be empty.
        /// </summary>
        internal unsafe void Pop(out RegionRect rect, out int index, out bool second, RegionStackEntry* entries)
        {
            var head = entries;
            var node = &head[--RegionCount];
            rect = node->rect;
            index = node->index;
            second = node->second;
        }
    }
}
