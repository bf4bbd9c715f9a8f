/*
 * Binds the content-object type of the multiply RGBW blend method to its runtime implementation.
 * Each CreateInstance call returns a new MultiplyRgbwBlendMethodImpl.
 */
using System;
using Torverex.Content.Model;
using TRgbwValue = Torverex.Scripting.Compatibility.RgbwColor;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    #region Fabrik

    internal class MultiplyRgbwBlendMethodFactory : ContentObjectFactory
    {
        #region Konstruktor

        internal MultiplyRgbwBlendMethodFactory() : base(Torverex.Content.Model.RgbwEffects.BlendMethods
                                                            .MultiplyRgbwBlendMethod.Type)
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
            return new MultiplyRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion
    }

    #endregion
}
