/*
 * Factory bound to SoftLightColorBlendMethod.Type; each CreateInstance call builds a new
 * SoftLightColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class SoftLightColorBlendMethodFactory : ContentObjectFactory
    {
        internal SoftLightColorBlendMethodFactory()
            : base(SoftLightColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new SoftLightColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
