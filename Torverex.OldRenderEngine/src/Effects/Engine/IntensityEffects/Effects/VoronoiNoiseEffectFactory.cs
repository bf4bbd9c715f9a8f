/*
 * Factory registered under VoronoiNoiseEffect.Type. Each instance it creates is a
 * CompatibilityVoronoiNoiseEffect that uses the factory's buffer manager.
 */
using System;

using A;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;

using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    public sealed class VoronoiNoiseEffectFactory : EffectFactory<HdrIntensity>
    {
        public VoronoiNoiseEffectFactory(IValueBufferManager<HdrIntensity> bufferManager)
            : base(VoronoiNoiseEffect.Type, bufferManager)
        {
        }

        /// <summary>
        /// Passes the owner, id and design-time identificator through unchanged; the effect's own
        /// constructor fixes the content type.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new CompatibilityVoronoiNoiseEffect(owner, id, this.BufferManager, designTimeObjectIdentificator);
        }
    }
}
