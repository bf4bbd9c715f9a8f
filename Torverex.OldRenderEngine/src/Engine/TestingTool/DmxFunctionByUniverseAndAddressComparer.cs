namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    using System.Collections.Generic;

    /// <summary>
    /// Orders by universe id first, then by address within a universe.
    /// </summary>
    internal sealed class DmxFunctionByUniverseAndAddressComparer : IComparer<TestPatternChannelData>
    {
        public int Compare(TestPatternChannelData x, TestPatternChannelData y)
        {
            //Two functions can only be compared if they are part of the same universe
            if (!x.DmxUniverseId.Equals(y.DmxUniverseId))
            {
                return x.DmxUniverseId.CompareTo(y.DmxUniverseId);
            }

            // Any sign-correct value is valid. For example, addresses 5 and 12 give -7.
            return x.DmxAddress - y.DmxAddress;
        }
    }
}
