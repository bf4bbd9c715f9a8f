/*
 * Declares the content object type for the normal blend method, created once at static
 * initialization from its name and identifier string, with the BlendMode content class as its
 * base.
 */
using System;
using Torverex.Content.Model.Animation;

namespace Torverex.Content.Model.ColorEffects.BlendMethods
{
    public static class NormalColorBlendMethod
    {
        #region Definition of normal color blend method

        // Type of torverex color blend method: NormalColorBlendMethod
        public static readonly ContentObjectType Type = new ContentObjectType(
            "NormalColorBlendMethod",
            "bfde4fec-1bc5-4b42-86f4-cefd9bb4ee42",
            ColorEffectContentClasses.BlendMode);

        #endregion             // Definition of normal color blend method

    }       // class NormalColorBlendMethod
}
