/*
 * Factory bound to ColorDodgeColorBlendMethod.Type; each CreateInstance call builds a new
 * ColorDodgeColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class ColorDodgeColorBlendMethodFactory : ContentObjectFactory
    {
        internal ColorDodgeColorBlendMethodFactory()
            : base(ColorDodgeColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ColorDodgeColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
