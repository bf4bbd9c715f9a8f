/*
 * Declares the content object type for the soft light blend method, created once at static
 * initialization from its name and identifier string, with the BlendMode content class as its
 * base.
 */
using System;
using Torverex.Content.Model.Animation;

namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
    public static class SoftLightColorBlendMethod
    {
        #region Definition of soft light color blend method

        // Type of MoMa blend method: SoftLightColorBlendMethod
        public static readonly ContentObjectType Type = new ContentObjectType(
            "SoftLightColorBlendMethod",
            "f7e04bb0-a906-431c-94ad-0e66e6b75c4b",
            ColorEffectContentClasses.BlendMode);

        #endregion             // Definition of soft light color blend method

    }       // class SoftLightColorBlendMethod
}
