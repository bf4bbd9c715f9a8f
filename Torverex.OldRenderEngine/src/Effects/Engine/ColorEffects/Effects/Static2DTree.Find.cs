namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal partial class Static2DTree
    {
        /// <summary>
        /// Finds the points inside the range (edges included) and writes their indices into result,
        /// which must hold every point; returns the count found. The search walks the tree from the
        /// root, X and Y levels alternating, and skips a subtree whose side of the split lies
        /// outside the range.
        /// </summary>
        public int Find(StableRectangle range, int[] result, RangeSearchContext context)
        {
            int count = 0;
            if (_pointsIndex == null || _count == 0)
            {
                return count;
            }

            context?.Clear();
            Search(0, true, ref range, result, ref count);
            return count;
        }

        private void Search(int node, bool isXLevel, ref StableRectangle range, int[] result, ref int count)
        {
            if (node >= _count)
            {
                return;
            }

            int point = _pointsIndex[node];
            double x = _xCoords[point];
            double y = _yCoords[point];

            if (range.Contains(x, y))
            {
                result[count++] = point;
            }

            // The left subtree holds the smaller coordinates of this level's axis, the right the
            // greater ones.
            double split = isXLevel ? x : y;
            double low = isXLevel ? range.Left : range.Top;
            double high = isXLevel ? range.Right : range.Bottom;
            int leftNode = (node << 1) + 1;

            if (low <= split)
            {
                Search(leftNode, !isXLevel, ref range, result, ref count);
            }

            if (high >= split)
            {
                Search(leftNode + 1, !isXLevel, ref range, result, ref count);
            }
        }
    }
}
