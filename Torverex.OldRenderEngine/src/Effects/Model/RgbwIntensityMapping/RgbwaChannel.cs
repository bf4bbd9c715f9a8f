namespace Torverex.OldRenderEngine.Effects.Model.RgbwIntensityMapping
{
    /// <summary>
    /// Defines an enum that identifies the red, green, blue, white and alpha channels.
    /// </summary>
    public enum RgbwaChannel
    {
        /// <summary>
        /// Red component.
        /// </summary>
        Red = 0,

        /// <summary>
        /// Green component.
        /// </summary>
        Green = 1,

        /// <summary>
        /// Blue component.
        /// </summary>
        Blue = 2,

        /// <summary>
        /// White component.
        /// </summary>
        White = 3,

        /// <summary>
        /// Alpha component.
        /// </summary>
        Alpha = 4,
    }
}
