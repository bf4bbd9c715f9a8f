namespace Torverex.OldRenderEngine.Effects.Model.ColorIntensityMapping
{
    using Torverex.Scripting.Compatibility;

    /// <summary>
    /// Defines an enum that identifies the color channels defined by the <see cref="RgbaIntensity"/> type.
    /// </summary>
    public enum RgbaChannel
    {
        /// <summary>
        /// Red component of the <see cref="RgbaIntensity"/> instance.
        /// </summary>
        Red = 0,

        /// <summary>
        /// Green component of the <see cref="RgbaIntensity"/> instance.
        /// </summary>
        Green = 1,

        /// <summary>
        /// Blue component of the <see cref="RgbaIntensity"/> instance.
        /// </summary>
        Blue = 2,

        /// <summary>
        /// Alpha component of the <see cref="RgbaIntensity"/> instance.
        /// </summary>
        Alpha = 3,
    }
}
