/*
 * Factory bound to DarkenColorBlendMethod.Type; each CreateInstance call builds a new
 * DarkenColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class DarkenColorBlendMethodFactory : ContentObjectFactory
    {
        internal DarkenColorBlendMethodFactory()
            : base(DarkenColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new DarkenColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
