/*
 * One stack frame for RegionStack: a rectangle, an integer index and a flag, stored and read back
 * together.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal struct RegionStackEntry
    {
        public bool second;
        public int index;
        public RegionRect rect;

        public RegionStackEntry(ref RegionRect rect, int index, bool second)
        {
            this.rect = rect;
            this.index = index;
            this.second = second;
        }
    }
}
