/*
 * Factory bound to ScreenColorBlendMethod.Type; each CreateInstance call builds a new
 * ScreenColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class ScreenColorBlendMethodFactory : ContentObjectFactory
    {
        internal ScreenColorBlendMethodFactory()
            : base(ScreenColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ScreenColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
