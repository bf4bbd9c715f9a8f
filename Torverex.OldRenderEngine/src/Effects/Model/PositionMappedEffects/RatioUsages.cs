namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// Defines an enum describing the different ratio usage modes during rendering.
    /// </summary>
    public enum RatioUsages
    {
        /// <summary>
        /// No aspect ratio correction should be applied.
        /// </summary>
        None = 0,

        /// <summary>
        /// Assume the smaller value as ratio source.
        /// </summary>
        Small = 1,

        /// <summary>
        /// Assume the larger value as ratio source.
        /// </summary>
        Large = 2,
    }
}
