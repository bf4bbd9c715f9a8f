/*
 * Factory registered under WipeEffect.Type. It creates CompatibilityWipeEffect instances over
 * double positions, each using the factory's buffer manager.
 */
using System;

using A;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;

using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    public sealed class WipeEffectFactory : EffectFactory<HdrIntensity>
    {
        public WipeEffectFactory(IValueBufferManager<HdrIntensity> manager)
            : base(WipeEffect.Type, manager)
        {
        }

        /// <summary>
        /// Passes the owner, id and design-time identificator through unchanged to the wipe effect.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new CompatibilityWipeEffect(owner, id, this.BufferManager, designTimeObjectIdentificator);
        }
    }
}
