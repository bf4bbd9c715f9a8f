/*
 * Factory bound to ColorColorBlendMethod.Type; each CreateInstance call builds a new
 * ColorColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class ColorColorBlendMethodFactory : ContentObjectFactory
    {
        internal ColorColorBlendMethodFactory()
            : base(ColorColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ColorColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
