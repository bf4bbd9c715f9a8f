/*
 * Creates color gradient effect objects for the ColorGradientEffect content type, giving each one
 * the ProPhotoColor buffer manager supplied to the factory.
 */
using System;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Autofac;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    public sealed class ColorGradientEffectFactory : EffectFactory<ProPhotoColor>
    {
        public ColorGradientEffectFactory(IValueBufferManager<ProPhotoColor> bufferManager)
            : base(ColorGradientEffect.Type, bufferManager)
        {

        }

        /// <summary>
        /// The content type is fixed inside the implementation's own constructor, so only the
        /// owner, id, buffer manager and design-time identifier are passed.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ColorGradientEffectImpl(owner, id, BufferManager, designTimeObjectIdentificator);
        }
    }
}
