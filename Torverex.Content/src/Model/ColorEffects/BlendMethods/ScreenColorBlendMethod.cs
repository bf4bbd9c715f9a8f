/*
 * Declares the content object type for the screen blend method, created once at static
 * initialization from its name and identifier string, with the BlendMode content class as its
 * base.
 */
using System;
using Torverex.Content.Model.Animation;

namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
    public static class ScreenColorBlendMethod
    {
        #region Definition of screen color blend method

        // Type of MoMa blend method: ScreenColorBlendMethod
        public static readonly ContentObjectType Type = new ContentObjectType(
            "ScreenColorBlendMethod",
            "3de0ec04-7abe-4ede-b304-6ddfb108787e",
            ColorEffectContentClasses.BlendMode);

        #endregion             // Definition of screen color blend method

    }       // class ScreenColorBlendMethod
}
