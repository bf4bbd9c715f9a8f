/*
 * Factory bound to HardLightColorBlendMethod.Type; each CreateInstance call builds a new
 * HardLightColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class HardLightColorBlendMethodFactory : ContentObjectFactory
    {
        internal HardLightColorBlendMethodFactory()
            : base(HardLightColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new HardLightColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
