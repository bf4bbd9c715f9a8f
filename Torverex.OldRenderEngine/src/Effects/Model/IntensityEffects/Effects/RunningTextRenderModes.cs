namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    /// <summary>
    /// Defines an enum specifying the different render modes of the <see cref="RunningTextIntensityEffect"/>.
    /// </summary>
    public enum RunningTextRenderModes
    {
        /// <summary>
        /// Symbol are set continuous to each other with optional spacings between each symbol.
        /// </summary>
        Chained = 0,

        /// <summary>
        /// Symbols are positioned one after each other in single lines.
        /// </summary>
        Single,
    }
}
