/*
 * Factory bound to ColorBurnColorBlendMethod.Type; each CreateInstance call builds a new
 * ColorBurnColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class ColorBurnColorBlendMethodFactory : ContentObjectFactory
    {
        internal ColorBurnColorBlendMethodFactory()
            : base(ColorBurnColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ColorBurnColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
