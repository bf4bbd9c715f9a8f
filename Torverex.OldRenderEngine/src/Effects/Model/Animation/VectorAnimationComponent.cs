namespace Torverex.OldRenderEngine.Effects.Model.Animation
{
    using Torverex.Scripting.Compatibility;

    /// <summary>
    /// Defines an enum specifying the three components of any <see cref="Vector"/> instance.
    /// </summary>
    public enum VectorAnimationComponent
    {
        /// <summary>
        /// The X component of the <see cref="Vector"/>.
        /// </summary>
        X,

        /// <summary>
        /// The Y component of the <see cref="Vector"/>.
        /// </summary>
        Y,

        /// <summary>
        /// The Z component of the <see cref="Vector"/>.
        /// </summary>
        Z
    }
}
