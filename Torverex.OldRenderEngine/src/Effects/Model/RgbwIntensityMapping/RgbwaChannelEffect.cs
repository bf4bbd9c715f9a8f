/*
 * Defines RGBWA channel effects for one, two and three dimensions, with the roles of the
 * decolorize effects swapped. Each class derives from the shared Class and the matching RGBW
 * transform class, and its effect reference accepts the matching intensity transform property
 * type. Each class also carries a channel property created with White as its value. Declaration
 * order still matters: Class must be initialized before the dimensional classes, and those before
 * the types.
 */
using System;
using Torverex.Content.Model;

using ModelAttributes = Torverex.Content.Model.Attributes;
using A1 = Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using A2 = Torverex.OldRenderEngine.Effects.Model.RgbwEffects;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwIntensityMapping
{
    public static class RgbwaChannelEffect
    {
        /// <summary>
        /// This one descriptor instance goes into all three classes. AddAttributes is therefore
        /// called on the same object once for each CreateClass call, three times in total.
        /// </summary>
        public static readonly EnumPropertyDescriptor<RgbwaChannel> PropertyChannel = 
            new EnumPropertyDescriptor<RgbwaChannel>(A.k.oy(57191), ContentObjectPropertyAccess.InitializableWriteableReadable, A.dy.atm, RgbwaChannel.White, A.bh.amx, null);

        /// <summary>
        /// Built from the same lookup argument as DecolorizeRgbwEffect.PropertyNameEffect.
        /// </summary>
        public static readonly string PropertyNameEffect = A.k.oy(13789);

        public static readonly ContentClass Class = new ContentClass(A.k.oy(57206), A.k.oy(57247), A.bg.agi);
        public static readonly ContentClass Class1D = CreateClass(A.k.oy(57284), A.k.oy(57331), A.bg.akz, A2.RgbwEffectContentClasses.TransformEffect1D, A1.IntensityEffectPropertyTypes.TransformEffect1D);
        public static readonly ContentClass Class2D = CreateClass(A.k.oy(57372), A.k.oy(57419), A.bg.ala, A2.RgbwEffectContentClasses.TransformEffect2D, A1.IntensityEffectPropertyTypes.TransformEffect2D);
        public static readonly ContentClass Class3D = CreateClass(A.k.oy(57460), A.k.oy(57507), A.bg.alb, A2.RgbwEffectContentClasses.TransformEffect3D, A1.IntensityEffectPropertyTypes.TransformEffect3D);

        public static readonly ContentObjectType Type1D = CreateType(A.k.oy(57284), A.k.oy(57331), Class1D);
        public static readonly ContentObjectType Type2D = CreateType(A.k.oy(57372), A.k.oy(57419), Class2D);
        public static readonly ContentObjectType Type3D = CreateType(A.k.oy(57460), A.k.oy(57507), Class3D);

        /// <summary>
        /// In the property array the channel descriptor comes first, ahead of the effect reference.
        /// </summary>
        private static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType propType)
        {
            return new ContentClass(
                name, identifier, description, Class,
                baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    PropertyChannel.AddAttributes(new ModelAttributes.ContentObjectPropertyInspectableAttribute()),
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, ContentObjectPropertyAccess.InitializableWriteableReadable, propType, A.bh.amt)
                        .AddAttributes(new ModelAttributes.ContentObjectPropertyInspectableAttribute(), new ModelAttributes.ContentObjectPropertyTimelineRepresentedAttribute())
                });
        }

        private static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // The same kind check as in DecolorizeRgbwEffect, with its own message argument.
            if (!contentClass.IsKindOf(Class))
                throw new ArgumentException(A.k.oy(57072), A.k.oy(13745));

            return new A.dx(name, identifier, contentClass);
        }
    }
}
