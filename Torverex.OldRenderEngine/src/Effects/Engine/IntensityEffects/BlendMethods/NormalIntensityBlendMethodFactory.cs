/*
 * Factory tied to NormalIntensityBlendMethod.Type through its base constructor; it builds
 * NormalIntensityBlendMethodImpl runtime objects.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
    internal class NormalIntensityBlendMethodFactory : ContentObjectFactory
    {
        #region Constructors

        internal NormalIntensityBlendMethodFactory()
            : base(NormalIntensityBlendMethod.Type)
        {
        }

        #endregion Constructors

        #region Overrides of ContentObjectFactory

        /// <summary>
        /// Creates a new instance each time, passing owner, id and design-time identifier through
        /// as given.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new NormalIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion Overrides of ContentObjectFactory
    }
}
