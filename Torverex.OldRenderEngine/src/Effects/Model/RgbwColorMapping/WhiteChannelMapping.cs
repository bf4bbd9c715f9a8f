namespace Torverex.OldRenderEngine.Effects.Model.RgbwColorMapping
{
    /// <summary>
    /// Defines the possible ways of filling the white channel.
    /// </summary>
    public enum WhiteChannelMapping
    {
        /// <summary>
        /// The white channel is being filled with the arithmetic average of all three color channels.
        /// </summary>
        Average = 0,

        /// <summary>
        /// The white channel is being filled with the minimum value of all three color channels.
        /// </summary>
        Minimum,

        /// <summary>
        /// The white channel is being filled with the maximum value of all three color channels.
        /// </summary>
        Maximum,

        /// <summary>
        /// The white channel is being calculated with a user defined formula.
        /// </summary>
        Formula,

        /// <summary>
        /// The white channel is being filled with the maximum value of all three color channels minus the minimum.
        /// This mode was introduced in the early version to keep the behaviour of Average.
        /// </summary>
        Offset,

        /// <summary>
        /// No white channel is rendered.
        /// </summary>
        Off,

        /// <summary>
        /// The white channel is filled via an hue analysis.
        /// </summary>
        ColorConversion,
    }
}
