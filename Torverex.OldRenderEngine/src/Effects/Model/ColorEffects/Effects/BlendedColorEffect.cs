/*
 * Registers blended color effects in one, two and three dimensions. The static constructor first
 * creates the shared Class. Then, for each dimension, it builds a base list of that class plus the
 * matching transform-effect class and hands it to BlendedEffect.CreateClass, together with that
 * dimension's render-effect reference and the blend-mode reference. Object types are created last,
 * each from its finished class, reusing the class's identifier and name.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
    using System.Collections.Generic;
    using Torverex.OldRenderEngine.Resources;
    using ContentClass = Torverex.Content.Model.ContentClass;
    using ContentObjectType = Torverex.Content.Model.ContentObjectType;

    #region Blended effect

    public static class BlendedColorEffect
    {
        public static readonly ContentObjectType Type1D;
        public static readonly ContentObjectType Type2D;
        public static readonly ContentObjectType Type3D;

        public static readonly ContentClass Class;
        public static readonly ContentClass Class1D;
        public static readonly ContentClass Class2D;
        public static readonly ContentClass Class3D;

        static BlendedColorEffect()
        {
            // Built before anything else because every per-dimension base list starts with it;
            // creating it later would put null into those lists.
            Class = new ContentClass(
                "{00AFC516-2AC4-4F32-BD79-6E9B2A7C1DB1}",
                "Blended Color Effect",
                ObjectBrowserGlyphs.BlendedColorEffect,
                BlendedEffect.Class);

            const string name1D = "Blended Color Effect 1D";
            const string name2D = "Blended Color Effect 2D";
            const string name3D = "Blended Color Effect 3D";

            // Each identifier serves both the class and the object type of its dimension, as do
            // the names above.
            const string type1D = "{069D4451-ED7E-44A5-B384-E757BA0D4583}";
            const string type2D = "{9CD9A369-5050-49F2-B1DA-6DB25B9AA98C}";
            const string type3D = "{B33BFB56-8E95-46FE-86ED-6D251261B9B8}";

            // 1D

            var class1DBase = new List<ContentClass>()
                {
                    Class,
                    ColorEffectContentClasses.TransformEffect1D,
                };

            // Two base classes go in the list. The 1D render-effect reference and the blend-mode
            // reference, which all three dimensions share, come after it.
            Class1D = BlendedEffect.CreateClass(
                type1D,
                name1D,
                ObjectBrowserGlyphs.BlendedColorEffect1D,
                class1DBase,
                ColorEffectPropertyTypes.RenderEffect1D,
                ColorEffectPropertyTypes.BlendMode);

            // 2D

            var class2DBase = new List<ContentClass>()
                {
                    Class,
                    ColorEffectContentClasses.TransformEffect2D,
                };

            Class2D = BlendedEffect.CreateClass(
                type2D,
                name2D,
                ObjectBrowserGlyphs.BlendedColorEffect2D,
                class2DBase,
                ColorEffectPropertyTypes.RenderEffect2D,
                ColorEffectPropertyTypes.BlendMode);

            // 3D

            var class3DBase = new List<ContentClass>()
                {
                    Class,
                    ColorEffectContentClasses.TransformEffect3D,
                };

            Class3D = BlendedEffect.CreateClass(
                type3D,
                name3D,
                ObjectBrowserGlyphs.BlendedColorEffect3D,
                class3DBase,
                ColorEffectPropertyTypes.RenderEffect3D,
                ColorEffectPropertyTypes.BlendMode);

            // Types

            Type1D = BlendedEffect.CreateType(type1D, name1D, Class1D);
            // Types must follow the classes: CreateType receives the finished class, which is
            // still null before the matching CreateClass call above.
            Type2D = BlendedEffect.CreateType(type2D, name2D, Class2D);
            Type3D = BlendedEffect.CreateType(type3D, name3D, Class3D);
        }
    }

    #endregion
}
