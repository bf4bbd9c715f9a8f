/*
 * Declares the content object type for the multiply blend method, created once at static
 * initialization from its name and identifier string, with the BlendMode content class as its
 * base.
 */
using System;
using Torverex.Content.Model.Animation;

namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
    public static class MultiplyColorBlendMethod
    {
        #region Definition of multiply color blend method

        // Type of MoMa blend method: MultiplyColorBlendMethod
        public static readonly ContentObjectType Type = new ContentObjectType(
            "MultiplyColorBlendMethod",
            "a36ceb76-64bb-485b-8f68-097d7c981c3f",
            ColorEffectContentClasses.BlendMode);

        #endregion             // Definition of multiply color blend method

    }       // class MultiplyColorBlendMethod
}
