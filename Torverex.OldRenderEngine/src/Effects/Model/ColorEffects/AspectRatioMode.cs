namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects
{
    using Torverex.OldRenderEngine.Effects.Model.ColorEffects.Sources;

    /// <summary>
    /// Defines an enum specifying the actual ratio mode of <see cref="LayoutCheckerSource"/>.
    /// </summary>
    public enum AspectRatioMode
    {
        /// <summary>
        /// Defines that the size should be stretched to fill the specifies target bounds.
        /// </summary>
        Stretch = 0,

        /// <summary>
        /// Defines that the size should be cropped in order to preserve an even aspect fillment.
        /// </summary>
        Crop = 1,

        /// <summary>
        /// Defines that the size should be interpolateted in order to fit inside the target bounds.
        /// </summary>
        Fit = 2,
    }
}
