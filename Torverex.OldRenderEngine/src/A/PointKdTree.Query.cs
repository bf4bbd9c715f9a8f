using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects;

namespace A
{
    internal sealed partial class PointKdTree
    {
        /// <summary>
        ///     Runs a query over the tree, writing the indices of the points inside the query
        ///     rectangle (edges included) into result, which must hold every stored point.
        /// </summary>
        /// <returns>The number of indices written.</returns>
        public int Query(StableRectangle query, int[] result, RangeSearchContext memory)
        {
            int found = 0;
            if (tree == null || count == 0)
            {
                return found;
            }

            memory?.Clear();
            Search(0, true, ref query, result, ref found);
            return found;
        }

        private void Search(int node, bool isXLevel, ref StableRectangle query, int[] result, ref int found)
        {
            if (node >= count)
            {
                return;
            }

            int point = tree[node];
            double x = xValues[point];
            double y = yValues[point];

            if (query.Contains(x, y))
            {
                result[found++] = point;
            }

            // The left subtree holds the smaller values of this level's axis, the right the
            // greater ones.
            double split = isXLevel ? x : y;
            double low = isXLevel ? query.Left : query.Top;
            double high = isXLevel ? query.Right : query.Bottom;
            int left = (node << 1) + 1;

            if (low <= split)
            {
                Search(left, !isXLevel, ref query, result, ref found);
            }

            if (high >= split)
            {
                Search(left + 1, !isXLevel, ref query, result, ref found);
            }
        }
    }
}
