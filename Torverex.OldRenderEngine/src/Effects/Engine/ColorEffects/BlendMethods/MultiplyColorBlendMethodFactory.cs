/*
 * Factory bound to MultiplyColorBlendMethod.Type; each CreateInstance call builds a new
 * MultiplyColorBlendMethodImpl from the owner, id and design-time identifier it is given.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods
{
    internal class MultiplyColorBlendMethodFactory : ContentObjectFactory
    {
        internal MultiplyColorBlendMethodFactory()
            : base(MultiplyColorBlendMethod.Type)
        { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new MultiplyColorBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }
    }
}
