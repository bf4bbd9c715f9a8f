/*
 * Factory bound to SaturationColorBlendMethod.Type; each CreateInstance call builds a new
 * SaturationColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class SaturationColorBlendMethodFactory : ContentObjectFactory
    {
        internal SaturationColorBlendMethodFactory()
            : base(SaturationColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new SaturationColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
