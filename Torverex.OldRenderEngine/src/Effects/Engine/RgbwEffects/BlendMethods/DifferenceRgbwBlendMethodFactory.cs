/*
 * Binds the content-object type of the difference RGBW blend method to its runtime implementation.
 * Each CreateInstance call returns a new DifferenceRgbwBlendMethodImpl.
 */
using System;
using Torverex.Content.Model;
using TRgbwValue = Torverex.Scripting.Compatibility.RgbwColor;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    #region Fabrik

    internal sealed class DifferenceRgbwBlendMethodFactory : ContentObjectFactory
    {
        #region Konstruktor

        internal DifferenceRgbwBlendMethodFactory() : base(Torverex.Content.Model.RgbwEffects.BlendMethods
                                                              .DifferenceRgbwBlendMethod.Type)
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
            return new DifferenceRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion
    }

    #endregion
}
