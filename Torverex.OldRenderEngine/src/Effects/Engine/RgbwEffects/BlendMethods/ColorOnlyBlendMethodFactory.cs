/*
 * Binds the content-object type of the colour-only RGBW blend method to its runtime
 * implementation. Each CreateInstance call returns a new ColorOnlyBlendMethodImpl.
 */
using System;
using Torverex.Content.Model;
using TRgbwValue = Torverex.Scripting.Compatibility.RgbwColor;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    #region Fabrik

    internal class ColorOnlyBlendMethodFactory : ContentObjectFactory
    {
        #region Konstruktor

        internal ColorOnlyBlendMethodFactory() : base(Torverex.Content.Model.RgbwEffects.BlendMethods.ColorOnlyBlendMethod
                                                         .Type)
        {
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Passes owner, id and the design-time identifier through unchanged and ignores nothing
        /// else.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
                                                         Object designTimeObjectIdentificator)
        {
            return new ColorOnlyBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion
    }

    #endregion
}
