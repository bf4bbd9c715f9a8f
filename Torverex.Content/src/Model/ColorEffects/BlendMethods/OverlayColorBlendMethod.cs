/*
 * Declares the content object type for the overlay blend method, created once at static
 * initialization from its name and identifier string, with the BlendMode content class as its
 * base.
 */
using System;
using Torverex.Content.Model.Animation;

namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
    public static class OverlayColorBlendMethod
    {
        #region Definition of overlay color blend method

        // Type of MoMa blend method: OverlayColorBlendMethod
        public static readonly ContentObjectType Type = new ContentObjectType(
            "OverlayColorBlendMethod",
            "c2f85645-01f8-4a76-a699-d71b1e2b3979",
            ColorEffectContentClasses.BlendMode);

        #endregion             // Definition of overlay color blend method

    }       // class OverlayColorBlendMethod
}
