/*
 * Factory bound to NormalColorBlendMethod.Type; each CreateInstance call builds a new
 * NormalColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal class NormalColorBlendMethodFactory : ContentObjectFactory
    {
        internal NormalColorBlendMethodFactory()
            : base(NormalColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new NormalColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
