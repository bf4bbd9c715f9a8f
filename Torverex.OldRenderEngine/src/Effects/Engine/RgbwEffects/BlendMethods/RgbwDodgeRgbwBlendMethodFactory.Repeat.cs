/*
 * Binds the content-object type of the RgbwDodge blend method to its runtime implementation. Each
 * CreateInstance call returns a new RgbwDodgeRgbwBlendMethodImpl.
 */
using System;
using Torverex.Content.Model;
using TRgbwValue = Torverex.Scripting.Compatibility.RgbwColor;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
    #region Fabrik

    internal sealed class RgbwDodgeRgbwBlendMethodFactory : ContentObjectFactory
    {
        #region Konstruktor

        internal RgbwDodgeRgbwBlendMethodFactory() : base(Torverex.Content.Model.RgbwEffects.BlendMethods
                                                             .RgbwDodgeRgbwBlendMethod.Type)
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
            return new RgbwDodgeRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
        }

        #endregion
    }

    #endregion
}
