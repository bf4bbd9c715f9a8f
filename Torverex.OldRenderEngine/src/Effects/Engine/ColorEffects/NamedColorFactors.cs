/*
 * Holds a name together with red, green, blue and extra float factors, and compares two such sets
 * by value. The four-argument constructor sets the extra factor to 0.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
    internal sealed class NamedColorFactors
    {
        public NamedColorFactors(string name, float redFactor, float greenFactor, float blueFactor)
        {
            Name = name;
            RedFactor = redFactor;
            GreenFactor = greenFactor;
            BlueFactor = blueFactor;
            ExtraFactor = 0f;
        }

        public NamedColorFactors(string name, float redFactor, float greenFactor, float blueFactor, float extraFactor)
        {
            Name = name;
            RedFactor = redFactor;
            GreenFactor = greenFactor;
            BlueFactor = blueFactor;
            ExtraFactor = extraFactor;
        }

        /// <summary>
        /// Uses exact float equality, so factors that differ only by rounding count as different,
        /// while two NaN factors count as equal. Name is compared ordinally and case-sensitively. A
        /// null other, or a null Name on this instance, throws.
        /// </summary>
        public bool IsEqualTo(NamedColorFactors other)
        {
            return BlueFactor.Equals(other.BlueFactor) && GreenFactor.Equals(other.GreenFactor) && Name.Equals(other.Name) &&
                   RedFactor.Equals(other.RedFactor) && ExtraFactor.Equals(other.ExtraFactor);
        }

        public float BlueFactor;
        public float GreenFactor;
        public string Name;
        public float RedFactor;
        public float ExtraFactor;
    }
}
