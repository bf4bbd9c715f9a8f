/*
 * Declares the content object type for the luminosity blend method, created once at static
 * initialization from its name and identifier string, with the BlendMode content class as its
 * base.
 */
using System;
using Torverex.Content.Model.Animation;

namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
    public static class LuminosityColorBlendMethod
    {
        #region Definition of luminosity color blend method

        // Type of MoMa blend method: LuminosityColorBlendMethod
        public static readonly ContentObjectType Type = new ContentObjectType(
            "LuminosityColorBlendMethod",
            "bfebedc8-f26b-431a-b6c4-6b4ca11185b0",
            ColorEffectContentClasses.BlendMode);

        #endregion             // Definition of luminosity color blend method

    }       // class LuminosityColorBlendMethod
}
