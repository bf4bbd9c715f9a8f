/*
 * Binds the content-object type of the normal RGBW blend method to its runtime implementation.
 * Each CreateInstance call returns a new NormalRgbwBlendMethodImpl.
 */
using System;
using Torverex.Content.Model;
using TRgbwValue = Torverex.Scripting.Compatibility.RgbwColor;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    #region Fabrik

    internal class NormalRgbwBlendMethodFactory : ContentObjectFactory
    {
        #region Konstruktor

        internal NormalRgbwBlendMethodFactory() : base(Torverex.Content.Model.RgbwEffects.BlendMethods
                                                          .NormalRgbwBlendMethod.Type)
        {
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Passes owner, id and the design-time identifier through unchanged to the new instance.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
                                                         Object designTimeObjectIdentificator)
        {
            return new NormalRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion
    }

    #endregion
}
