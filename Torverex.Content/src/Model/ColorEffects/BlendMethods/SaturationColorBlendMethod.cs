/*
 * Declares the content object type for the saturation blend method, created once at static
 * initialization from its name and identifier string, with the BlendMode content class as its
 * base.
 */
using System;
using Torverex.Content.Model.Animation;

namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
    public static class SaturationColorBlendMethod
    {
        #region Definition of saturation color blend method

        // Type of MoMa blend method: SaturationColorBlendMethod
        public static readonly ContentObjectType Type = new ContentObjectType(
            "SaturationColorBlendMethod",
            "a4a0014c-ab75-43c3-9d50-4c3ea0df8272",
            ColorEffectContentClasses.BlendMode);

        #endregion             // Definition of saturation color blend method

    }       // class SaturationColorBlendMethod
}
