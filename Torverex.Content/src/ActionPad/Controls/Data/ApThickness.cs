/*
 * Stores four edge distances as plain mutable values. The parameterless constructor sets all four
 * to zero, and the other constructor takes them in the order left, top, right, bottom.
 */
namespace Torverex.Content.ActionPad.Controls.Data
{
    public class ApThickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public ApThickness()
        {
            this.Left = this.Top = this.Right = this.Bottom = 0d;
        }

        public ApThickness(double left, double top, double right, double bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

    }
}
