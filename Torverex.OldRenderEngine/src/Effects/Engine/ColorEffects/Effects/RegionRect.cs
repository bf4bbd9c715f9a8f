/*
 * Axis-aligned rectangle stored as minimum and maximum corners, with overlap, point and
 * containment tests that treat every edge as inside.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal struct RegionRect
    {
        public double xCoord;
        public double yCoord;
        public double yMax;
        public double xMax;

        /// <summary>
        /// Arguments are min X, min Y, max X, max Y.
        /// </summary>
        public RegionRect(double x, double y, double xMax, double yMax)
        {
            xCoord = x;
            this.xMax = xMax;
            yCoord = y;
            this.yMax = yMax;
        }

        public bool Intersects(RegionRect with)
        {
            // Touching edges count as overlap, so [0,1]×[0,1] and [1,2]×[0,1] intersect.
            return (xCoord <= with.xMax &&
                    xMax >= with.xCoord &&
                    yCoord <= with.yMax &&
                    yMax >= with.yCoord);
        }

        public bool IsOn(double x, double y)
        {
            return xCoord <= x && x <= xMax && yCoord <= y && y <= yMax;
        }

        public bool ContainsRect(RegionRect rect)
        {
            return (xCoord <= rect.xCoord && rect.xMax <= xMax &&
                    yCoord <= rect.yCoord && rect.yMax <= yMax);
        }
    }
}
