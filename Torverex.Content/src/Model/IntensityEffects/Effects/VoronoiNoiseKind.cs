/*
 * Voronoi noise variants with fixed values 0 to 6, including two difference kinds and Crackle.
 */
namespace Torverex.Content.Model.IntensityEffects.Effects
{
    public enum VoronoiNoiseKind
    {
        First = 0,

        Second = 1,

        Third = 2,

        Forth = 3,

        Difference21 = 4,

        Difference32 = 5,

        Crackle = 6
    }
}
