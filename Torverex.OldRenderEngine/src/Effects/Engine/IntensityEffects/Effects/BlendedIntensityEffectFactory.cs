/*
 * Builds blended intensity effects: the constructor stores a content type and an HdrIntensity
 * buffer manager in EffectFactory, and each CreateInstance call returns a new effect that carries
 * those two along with the caller's owner, id and design-time object.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
	using System;
	using Torverex.Content.Model;
    using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

    /// <summary>
    /// Factory for blended intensity effects that shares its buffer manager.
    /// </summary>
    public sealed class BlendedIntensityEffectFactory<TPositionType> : EffectFactory<HdrIntensity>
    {
        public BlendedIntensityEffectFactory(ContentObjectType manufacturedType, IValueBufferManager<HdrIntensity> bufferManager)
            : base(manufacturedType, bufferManager)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            // TPositionType is used only to close the generic effect type; the factory does
            // nothing else with it.
            return new BlendedIntensityEffectImpl<TPositionType>(owner, ManufacturedType, id, BufferManager, designTimeObjectIdentificator);
        }
    }
}
