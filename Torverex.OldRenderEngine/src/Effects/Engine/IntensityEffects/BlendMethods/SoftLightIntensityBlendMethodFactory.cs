/*
 * Factory tied to SoftLightIntensityBlendMethod.Type through its base constructor; it builds
 * SoftLightIntensityBlendMethodImpl runtime objects.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
    internal sealed class SoftLightIntensityBlendMethodFactory : ContentObjectFactory
    {
        #region Constructors

        internal SoftLightIntensityBlendMethodFactory()
            : base(SoftLightIntensityBlendMethod.Type)
        {
        }

        #endregion Constructors

        #region Overrides of ContentObjectFactory

        /// <summary>
        /// Every call constructs a new instance, handing owner, id and design-time identifier
        /// through unchanged.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new SoftLightIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion Overrides of ContentObjectFactory
    }
}
