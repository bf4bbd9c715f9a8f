/*
 * Defines the Decolorize effect model: a root class, 1D, 2D and 3D variants, and object types
 * wrapping those variants. Each variant has a single property that references a color effect of
 * the same dimension, and each is placed under the intensity render-effect class of that
 * dimension. Static initializers run in textual order, so Class must be initialized before the
 * Class fields, and those before the Type fields.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using System;
namespace Torverex.OldRenderEngine.Effects.Model.ColorIntensityMapping
{
    public static class DecolorizeEffect
    {
        public static readonly string PropertyNameEffect = "ColorEffect";
        /// <summary>
        /// Root class; its category has no .ColorEffectV3 suffix, unlike the variants' category.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass("Torverex.Model.ColorEffect.Decolorize", "DecolorizeEffectV3", "Torverex.Model.RenderEffects.ColorEffects", null, null);
        public static readonly ContentClass Class1D = DecolorizeEffect.CreateClass("Torverex.Model.ColorEffect.Decolorize1D", "Decolorize1DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", IntensityEffectContentClasses.RenderEffect1D, ColorEffectPropertyTypes.RenderEffect1D);
        public static readonly ContentClass Class2D = DecolorizeEffect.CreateClass("Torverex.Model.ColorEffect.Decolorize2D", "Decolorize2DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", IntensityEffectContentClasses.RenderEffect2D, ColorEffectPropertyTypes.RenderEffect2D);
        public static readonly ContentClass Class3D = DecolorizeEffect.CreateClass("Torverex.Model.ColorEffect.Decolorize3D", "Decolorize3DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", IntensityEffectContentClasses.RenderEffect3D, ColorEffectPropertyTypes.RenderEffect3D);
        public static readonly ContentObjectType Type1D = DecolorizeEffect.CreateObjectType("Torverex.Model.ColorEffect.Decolorize1D", "Decolorize1DEffect", DecolorizeEffect.Class1D);
        public static readonly ContentObjectType Type2D = DecolorizeEffect.CreateObjectType("Torverex.Model.ColorEffect.Decolorize2D", "Decolorize2DEffect", DecolorizeEffect.Class2D);
        public static readonly ContentObjectType Type3D = DecolorizeEffect.CreateObjectType("Torverex.Model.ColorEffect.Decolorize3D", "Decolorize3DEffect", DecolorizeEffect.Class3D);
        /// <summary>
        /// Builds a fresh reference descriptor on each call, so the three variants share no
        /// descriptor instance. effectType decides which dimension of color effect the property
        /// accepts; for example, Class3D gets ColorEffectPropertyTypes.RenderEffect3D.
        /// </summary>
        private static ContentClass CreateClass(string identifier, string name, string category, ContentClass parentClass, ObjectRefPropertyType effectType)
        {
            return new ContentClass(identifier, name, category, DecolorizeEffect.Class, parentClass, new ContentObjectPropertyDescriptor<DesignTimeContentObject, RuntimeContentObject>[1]
            {
                new ObjectRefPropertyDescriptor(DecolorizeEffect.PropertyNameEffect, "Color Effect", ContentObjectPropertyAccess.ReadWrite, effectType, "Effect Generator", null).AddAttributes(new ContentObjectPropertyInspectableAttribute { }, new ContentObjectPropertyTimelineRepresentedAttribute { })
            }, null);
        }
        /// <summary>
        /// Throws ArgumentException for a class that is not a kind of DecolorizeEffect.Class;
        /// otherwise it wraps the class in a DecolorizeEffectObjectType with the given identifier
        /// and name.
        /// </summary>
        private static ContentObjectType CreateObjectType(string identifier, string name, ContentClass effectClass)
        {
            if (!effectClass.IsKindOf(DecolorizeEffect.Class))
            {
                throw new ArgumentException("Content class is not based on the Decolorize Effect.", "effectClass");
            }
            return new DecolorizeEffectObjectType(identifier, name, effectClass);
        }
    }
}
