using System;
using Torverex.Contracts.Content.Effects;

namespace Torverex.Contracts.Internal.Content.Effects
{
    /// <summary>
    /// An effect of a sequence whose placement can be filled in while the sequence is read.
    /// Times are given in microseconds; <see cref="IEffect"/> shows them as <see cref="TimeSpan"/>.
    /// </summary>
    public interface IEffectInternal : IEffect
    {
        /// <summary>
        /// Gets or sets the name of the layout group the effect plays on.
        /// </summary>
        new string GroupIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the name of the layout the effect plays on.
        /// </summary>
        new string LayoutIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the length in microseconds.
        /// </summary>
        new long Length { get; set; }

        /// <summary>
        /// Gets or sets the offset in microseconds.
        /// </summary>
        new long Offset { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the sequence holding the effect.
        /// </summary>
        new string SequenceIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the start in microseconds.
        /// </summary>
        new long Start { get; set; }

        /// <summary>
        /// Gets or sets the id of the layout group the effect plays on.
        /// </summary>
        new Guid TargetGroupId { get; set; }
    }
}
