/*
 * Factory tied to DarkenIntensityBlendMethod.Type through its base constructor; it builds
 * DarkenIntensityBlendMethodImpl runtime objects.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
    internal sealed class DarkenIntensityBlendMethodFactory : ContentObjectFactory
    {
        #region Constructors

        internal DarkenIntensityBlendMethodFactory()
            : base(DarkenIntensityBlendMethod.Type)
        {
        }

        #endregion Constructors

        #region Overrides of ContentObjectFactory

        /// <summary>
        /// Each call creates a new instance and passes owner, id and design-time identifier
        /// straight through, caching nothing.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new DarkenIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion Overrides of ContentObjectFactory
    }
}
