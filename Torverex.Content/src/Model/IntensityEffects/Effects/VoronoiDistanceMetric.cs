/*
 * Distance metrics for Voronoi effects, with explicit values 0 to 6 from Euclidean to Minkowski5.
 */
namespace Torverex.Content.Model.IntensityEffects.Effects
{
    public enum VoronoiDistanceMetric
    {
        Euclidean = 0,

        EuclideanSquare = 1,

        Quadratic = 2,

        Manhattan = 3,

        Chebychev = 4,

        Minkowski4 = 5,

        Minkowski5 = 6
    }
}
