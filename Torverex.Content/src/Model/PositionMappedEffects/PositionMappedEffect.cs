namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Content class of the effects whose values depend on the position that they are rendered
    /// at.
    /// </summary>
    public static class PositionMappedEffect
    {
        /// <summary>The content class that every position-mapped effect derives from.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "PositionMappedEffect",
            "TORVEREX.PositionMappedEffect",
            "Effect whose values depend on the render position",
            RenderEffect.Class);
    }
}
