namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    /// <summary>
    /// Defines the distance metric to apply for a <see cref="VoronoiIntensityEffect"/>.
    /// </summary>
    public enum VoronoiDistanceMetric : int
    {
        /// <summary>
        /// Using euclidean distance.
        /// </summary>
        Euclidean = 0,

        /// <summary>
        /// Using euclidean square distance.
        /// </summary>
        EuclideanSquare = 1,

        /// <summary>
        /// Using quadratic distance.
        /// </summary>
        Quadratic = 2,

        /// <summary>
        /// Using manhattan  distance.
        /// </summary>
        Manhattan = 3,

        /// <summary>
        /// Using chebychev distance.
        /// </summary>
        Chebychev = 4,

        /// <summary>
        /// Using minkowski distance with power of four.
        /// </summary>
        Minkowski4 = 5,

        /// <summary>
        /// Using minkowski distance with power of five.
        /// </summary>
        Minkowski5 = 6
    }
}
