/*
 * Factory bound to DifferenceColorBlendMethod.Type; each CreateInstance call builds a new
 * DifferenceColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal sealed class DifferenceColorBlendMethodFactory : ContentObjectFactory
    {
        internal DifferenceColorBlendMethodFactory()
            : base(DifferenceColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new DifferenceColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
