/*
 * Factory bound to HueColorBlendMethod.Type; each CreateInstance call builds a new
 * HueColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class HueColorBlendMethodFactory : ContentObjectFactory
    {
        internal HueColorBlendMethodFactory()
            : base(HueColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new HueColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
