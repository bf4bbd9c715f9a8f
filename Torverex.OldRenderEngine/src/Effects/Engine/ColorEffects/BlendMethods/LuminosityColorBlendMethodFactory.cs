/*
 * Factory bound to LuminosityColorBlendMethod.Type; each CreateInstance call builds a new
 * LuminosityColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class LuminosityColorBlendMethodFactory : ContentObjectFactory
    {
        internal LuminosityColorBlendMethodFactory()
            : base(LuminosityColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new LuminosityColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
