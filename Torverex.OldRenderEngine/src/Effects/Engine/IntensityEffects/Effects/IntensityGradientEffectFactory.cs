/*
 * Builds intensity gradient effects whose content type is fixed to IntensityGradientEffect.Type,
 * so callers supply only the HdrIntensity buffer manager.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
	using System;
	using Torverex.Content.Model;
    using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

    /// <summary>
    /// Factory for intensity gradient effects with a fixed content type.
    /// </summary>
    public sealed class IntensityGradientEffectFactory : EffectFactory<HdrIntensity>
    {
        public IntensityGradientEffectFactory(IValueBufferManager<HdrIntensity> bufferManager)
            : base(Torverex.Content.Model.IntensityEffects.Effects.IntensityGradientEffect.Type, bufferManager)
        {

        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            // Unlike the blended factory, this call does not pass ManufacturedType on; each call
            // returns a new effect that shares the factory's buffer manager.
            return new IntensityGradientEffectImpl(owner, id, BufferManager, designTimeObjectIdentificator);
        }
    }
}
