/*
 * Factory bound to LightenColorBlendMethod.Type; each CreateInstance call builds a new
 * LightenColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class LightenColorBlendMethodFactory : ContentObjectFactory
    {
        internal LightenColorBlendMethodFactory()
            : base(LightenColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new LightenColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
