using Torverex.Contracts.Content.Effects;

namespace Torverex.Contracts.Internal.Content.Effects
{
    /// <summary>
    /// An image effect of a sequence whose placement can be filled in while the sequence is read.
    /// </summary>
    public interface IImageEffectInternal : IEffectInternal, IImageEffect
    {
    }
}
