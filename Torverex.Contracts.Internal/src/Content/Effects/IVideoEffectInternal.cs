using Torverex.Contracts.Content.Effects;

namespace Torverex.Contracts.Internal.Content.Effects
{
    /// <summary>
    /// A video effect of a sequence whose placement can be filled in while the sequence is read.
    /// </summary>
    public interface IVideoEffectInternal : IEffectInternal, IVideoEffect
    {
    }
}
