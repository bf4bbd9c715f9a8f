/*
 * Factory for white noise over any position type. The content type comes from the constructor, so
 * this one class can serve several types.
 */
using System;

using A;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    public sealed class WhiteNoiseEffectFactory<TPositionType> : EffectFactory<HdrIntensity>
    {
        public WhiteNoiseEffectFactory(ContentObjectType type, IValueBufferManager<HdrIntensity> bufferManager)
            : base(type, bufferManager)
        {
        }

        /// <summary>
        /// Creates the effect with the base factory's ManufacturedType and BufferManager, passing
        /// the owner, id and identificator through unchanged.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new CompatibilityWhiteNoiseEffect<TPositionType>(owner, this.ManufacturedType, id, this.BufferManager, designTimeObjectIdentificator);
        }
    }
}
