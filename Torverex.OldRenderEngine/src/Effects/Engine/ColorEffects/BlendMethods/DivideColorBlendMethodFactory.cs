/*
 * Factory bound to DivideColorBlendMethod.Type; each CreateInstance call builds a new
 * DivideColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal class DivideColorBlendMethodFactory : ContentObjectFactory
    {
        internal DivideColorBlendMethodFactory()
            : base(DivideColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new DivideColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
