/*
 * Orders test pattern entries by DMX universe, then by DMX address within the same universe.
 */
using Torverex.Base.Utils;
using Torverex.OldRenderEngine.Rendering.Data;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    internal class TestPatternChannelDataDmxComparer : IComparer<TestPatternChannelData>
    {
        public int Compare(TestPatternChannelData x, TestPatternChannelData y)
        {
            if (!x.DmxUniverseId.Equals(y.DmxUniverseId)) return x.DmxUniverseId.CompareTo(y.DmxUniverseId);
            // Within one universe the lower address sorts first, e.g. 10 against 12 gives -2.
            return x.DmxAddress - y.DmxAddress;
        }
    }
}
