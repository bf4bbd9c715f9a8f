/*
 * Defines the RGBA channel effect model: a root class, 1D, 2D and 3D variants, and object types
 * wrapping those variants. Each variant is parented on the color transform-effect class of its
 * dimension. It exposes a channel choice and a reference to an intensity transform effect of the
 * same dimension. PropertyChannel and Class are declared first because the Class fields read them
 * during static initialization, which runs in textual order.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using System;
namespace Torverex.OldRenderEngine.Effects.Model.ColorIntensityMapping
{
    public static class RgbaChannelEffect
    {
        /// <summary>
        /// This one descriptor instance is placed in all three variant classes, and the channel
        /// defaults to RgbaChannel.Alpha.
        /// </summary>
        public static readonly EnumPropertyDescriptor<RgbaChannel> PropertyChannel = new EnumPropertyDescriptor<RgbaChannel>("Channel", ContentObjectPropertyAccess.ReadWrite, RgbaChannelType.Default, RgbaChannel.Alpha, "Data", null);
        public static readonly string PropertyNameEffect = "ColorEffect";
        public static readonly ContentClass Class = new ContentClass("Torverex.Model.ColorEffect.RgbaChannel", "RgbaChannelEffect", "Torverex.Model.RenderEffects.ColorEffects", null, null);
        /// <summary>
        /// The parent and the effect type come from different families: the class sits under
        /// ColorEffectContentClasses, while the referenced effect type comes from
        /// IntensityEffectPropertyTypes.
        /// </summary>
        public static readonly ContentClass Class1D = RgbaChannelEffect.CreateClass("Torverex.Model.ColorEffect.RgbaChannel1D", "RgbaChannel1DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", ColorEffectContentClasses.TransformEffect1D, IntensityEffectPropertyTypes.TransformEffect1D);
        public static readonly ContentClass Class2D = RgbaChannelEffect.CreateClass("Torverex.Model.ColorEffect.RgbaChannel2D", "RgbaChannel2DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", ColorEffectContentClasses.TransformEffect2D, IntensityEffectPropertyTypes.TransformEffect2D);
        public static readonly ContentClass Class3D = RgbaChannelEffect.CreateClass("Torverex.Model.ColorEffect.RgbaChannel3D", "RgbaChannel3DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", ColorEffectContentClasses.TransformEffect3D, IntensityEffectPropertyTypes.TransformEffect3D);
        public static readonly ContentObjectType Type1D = RgbaChannelEffect.CreateObjectType("Torverex.Model.ColorEffect.RgbaChannel1D", "RgbaChannel1DEffect", RgbaChannelEffect.Class1D);
        public static readonly ContentObjectType Type2D = RgbaChannelEffect.CreateObjectType("Torverex.Model.ColorEffect.RgbaChannel2D", "RgbaChannel2DEffect", RgbaChannelEffect.Class2D);
        public static readonly ContentObjectType Type3D = RgbaChannelEffect.CreateObjectType("Torverex.Model.ColorEffect.RgbaChannel3D", "RgbaChannel3DEffect", RgbaChannelEffect.Class3D);
        /// <summary>
        /// Unlike PropertyChannel, the effect descriptor is created anew on each call and built
        /// without a display-name argument. effectType picks the dimension; for example, Class2D
        /// gets IntensityEffectPropertyTypes.TransformEffect2D.
        /// </summary>
        private static ContentClass CreateClass(string identifier, string name, string category, ContentClass parentClass, ObjectRefPropertyType effectType)
        {
            return new ContentClass(identifier, name, category, RgbaChannelEffect.Class, parentClass, new ContentObjectPropertyDescriptor[2]
            {
                RgbaChannelEffect.PropertyChannel.AddAttributes(new ContentObjectPropertyInspectableAttribute { }),
                new ObjectRefPropertyDescriptor(RgbaChannelEffect.PropertyNameEffect, ContentObjectPropertyAccess.ReadWrite, effectType, "Effect Generator", null).AddAttributes(new ContentObjectPropertyInspectableAttribute { }, new ContentObjectPropertyTimelineRepresentedAttribute { })
            }, null);
        }
        /// <summary>
        /// Throws ArgumentException when effectClass is not a kind of RgbaChannelEffect.Class, so
        /// only classes from this hierarchy become RgbaChannelEffectObjectType instances.
        /// </summary>
        private static ContentObjectType CreateObjectType(string identifier, string name, ContentClass effectClass)
        {
            if (!effectClass.IsKindOf(RgbaChannelEffect.Class))
            {
                throw new ArgumentException("Content class is not based on the Rgba Channel Effect.", "effectClass");
            }
            return new RgbaChannelEffectObjectType(identifier, name, effectClass);
        }
    }
}
