/*
 * Builds running text effects for a content type chosen by the caller, keeping that type and the
 * HdrIntensity buffer manager in EffectFactory.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Scripting.Compatibility;
    using Torverex.Contracts.Internal.Utils;

    /// <summary>
    /// Factory for running text effects that shares its buffer manager.
    /// </summary>
    public sealed class RunningTextEffectFactory : EffectFactory<HdrIntensity>
    {
        public RunningTextEffectFactory(ContentObjectType type, IValueBufferManager<HdrIntensity> manager)
            : base(type, manager)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            // Only the buffer manager reaches the effect; the type given to the constructor stays
            // in the base class and is not passed here.
            return new RunningTextEffectImpl(owner, id, BufferManager, designTimeObjectIdentificator);
        }
    }
}
