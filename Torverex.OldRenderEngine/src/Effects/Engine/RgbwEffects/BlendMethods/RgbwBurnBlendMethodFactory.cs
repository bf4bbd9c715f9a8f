/*
 * Binds the content-object type of the RgbwBurn blend method to its runtime implementation. Each
 * CreateInstance call returns a new RgbwBurnBlendMethodImpl.
 */
using System;
using Torverex.Content.Model;
using TRgbwValue = Torverex.Scripting.Compatibility.RgbwColor;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    #region Fabrik

    internal sealed class RgbwBurnBlendMethodFactory : ContentObjectFactory
    {
        #region Konstruktor

        internal RgbwBurnBlendMethodFactory() : base(Torverex.Content.Model.RgbwEffects.BlendMethods
                                                        .RgbwBurnBlendMethod.Type)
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
            return new RgbwBurnBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion
    }

    #endregion
}
