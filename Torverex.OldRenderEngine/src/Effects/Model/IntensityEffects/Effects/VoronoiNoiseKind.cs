namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    /// <summary>
    /// Defines the noise kind to apply for a <see cref="VoronoiIntensityEffect"/>.
    /// </summary>
    public enum VoronoiNoiseKind : int
    {
        /// <summary>
        /// The first (closest) distance.
        /// </summary>
        First = 0,

        /// <summary>
        /// The second (2nd closest) distance.
        /// </summary>
        Second = 1,

        /// <summary>
        /// The third (3rd closest) distance.
        /// </summary>
        Third = 2,

        /// <summary>
        /// The forth (4rd closest) distance.
        /// </summary>
        Forth = 3,

        /// <summary>
        /// Difference between the second closest and the first closest.
        /// </summary>
        Difference21 = 4,

        /// <summary>
        /// Difference between the third closest and the second closest.
        /// </summary>
        Difference32 = 5,

        /// <summary>
        /// Difference between the forth closest and the third closest.
        /// </summary>
        Crackle = 6
    }
}
