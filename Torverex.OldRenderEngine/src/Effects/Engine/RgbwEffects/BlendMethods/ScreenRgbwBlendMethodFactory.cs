/*
 * Binds the content-object type of the screen RGBW blend method to its runtime implementation.
 * Each CreateInstance call returns a new ScreenRgbwBlendMethodImpl.
 */
using System;
using Torverex.Content.Model;
using TRgbwValue = Torverex.Scripting.Compatibility.RgbwColor;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    #region Fabrik

    internal sealed class ScreenRgbwBlendMethodFactory : ContentObjectFactory
    {
        #region Konstruktor

        internal ScreenRgbwBlendMethodFactory() : base(Torverex.Content.Model.RgbwEffects.BlendMethods
                                                          .ScreenRgbwBlendMethod.Type)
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
            return new ScreenRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion
    }

    #endregion
}
