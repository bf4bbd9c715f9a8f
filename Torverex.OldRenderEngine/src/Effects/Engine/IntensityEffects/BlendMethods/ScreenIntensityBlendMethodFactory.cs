/*
 * Factory tied to ScreenIntensityBlendMethod.Type through its base constructor; it builds
 * ScreenIntensityBlendMethodImpl runtime objects.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
    internal sealed class ScreenIntensityBlendMethodFactory : ContentObjectFactory
    {
        #region Constructors

        internal ScreenIntensityBlendMethodFactory()
            : base(ScreenIntensityBlendMethod.Type)
        {
        }

        #endregion Constructors

        #region Overrides of ContentObjectFactory

        /// <summary>
        /// Builds a separate instance on every call from owner, id and design-time identifier.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            return new ScreenIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion Overrides of ContentObjectFactory
    }
}
