/*
 * Mutable record of a named color made of red, green and blue part factors and an extra value,
 * with two constructors and a test that compares it field by field with another instance.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
    internal class RgbXExtendedColor
    {
        public float BluePartFactor;

        public float GreenPartFactor;

        public string Name;

        public float RedPartFactor;

        public float Value;

        public RgbXExtendedColor(string n, float rp, float gp, float bp)
        {
            Name = n;
            RedPartFactor = rp;
            GreenPartFactor = gp;
            BluePartFactor = bp;
            // The four-argument form leaves Value at 0.
            Value = 0f;
        }

        public RgbXExtendedColor(string n, float rp, float gp, float bp, float vp)
        {
            Name = n;
            RedPartFactor = rp;
            GreenPartFactor = gp;
            BluePartFactor = bp;
            Value = vp;
        }

        /// <summary>
        /// This overload compares all five fields exactly; it does not override object.Equals or
        /// GetHashCode, so hashed collections still use reference identity. A null argument or a
        /// null Name throws.
        /// </summary>
        public bool Equals(RgbXExtendedColor toCompare)
        {
            if (BluePartFactor.Equals(toCompare.BluePartFactor) &&
                GreenPartFactor.Equals(toCompare.GreenPartFactor) &&
                Name.Equals(toCompare.Name) &&
                RedPartFactor.Equals(toCompare.RedPartFactor) &&
                Value.Equals(toCompare.Value))
            {
                return true;
            }
            return false;
        }
    }
}
