/*
 * Factory bound to OverlayColorBlendMethod.Type; each CreateInstance call builds a new
 * OverlayColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class OverlayColorBlendMethodFactory : ContentObjectFactory
    {
        internal OverlayColorBlendMethodFactory()
            : base(OverlayColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new OverlayColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
