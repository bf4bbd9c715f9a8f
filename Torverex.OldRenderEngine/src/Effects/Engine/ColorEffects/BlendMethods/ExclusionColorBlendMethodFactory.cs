/*
 * Factory bound to ExclusionColorBlendMethod.Type; each CreateInstance call builds a new
 * ExclusionColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class ExclusionColorBlendMethodFactory : ContentObjectFactory
    {
        internal ExclusionColorBlendMethodFactory()
            : base(ExclusionColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ExclusionColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
