/*
 * Defines decolorize effects for one, two and three dimensions. Each dimensional class derives
 * both from the shared Class and from the matching intensity transform class. Each holds one
 * reference property whose allowed target is the matching RGBW transform property type. Field
 * initializers run in declaration order, so Class is set before CreateClass reads it, and each
 * dimensional class is set before CreateType checks it. CreateType rejects classes that are not of
 * kind Class.
 */
using System;
using Torverex.Content.Model;

using ModelAttributes = Torverex.Content.Model.Attributes;
using A1 = Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using A2 = Torverex.OldRenderEngine.Effects.Model.RgbwEffects;

namespace Torverex.OldRenderEngine.Effects.Model.RgbwIntensityMapping
{
    public static class DecolorizeRgbwEffect
    {
        public static readonly string PropertyNameEffect = A.k.oy(13789);

        /// <summary>
        /// Common base for the three dimensional classes; no property list is passed when it is
        /// created.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(A.k.oy(56665), A.k.oy(56710), A.bg.agj);
        public static readonly ContentClass Class1D = CreateClass(A.k.oy(56753), A.k.oy(56804), A.bg.agl, A1.IntensityEffectContentClasses.TransformEffect1D, A2.RgbwEffectPropertyTypes.TransformEffect1D);
        public static readonly ContentClass Class2D = CreateClass(A.k.oy(56849), A.k.oy(56900), A.bg.agm, A1.IntensityEffectContentClasses.TransformEffect2D, A2.RgbwEffectPropertyTypes.TransformEffect2D);
        public static readonly ContentClass Class3D = CreateClass(A.k.oy(56945), A.k.oy(56996), A.bg.agn, A1.IntensityEffectContentClasses.TransformEffect3D, A2.RgbwEffectPropertyTypes.TransformEffect3D);

        public static readonly ContentObjectType Type1D = CreateType(A.k.oy(56753), A.k.oy(56804), Class1D);
        public static readonly ContentObjectType Type2D = CreateType(A.k.oy(56849), A.k.oy(56900), Class2D);
        public static readonly ContentObjectType Type3D = CreateType(A.k.oy(56945), A.k.oy(56996), Class3D);

        /// <summary>
        /// A fresh descriptor is created on each call, so the three classes do not share one
        /// descriptor instance.
        /// </summary>
        private static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType propType)
        {
            return new ContentClass(
                name, identifier, description, Class,
                baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, ContentObjectPropertyAccess.InitializableWriteableReadable, propType, A.bh.amu)
                        .AddAttributes(new ModelAttributes.ContentObjectPropertyInspectableAttribute(), new ModelAttributes.ContentObjectPropertyTimelineRepresentedAttribute())
                });
        }

        private static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // The three callers pass classes built by CreateClass with Class as a base. Any other
            // class gets an ArgumentException here.
            if (!contentClass.IsKindOf(Class))
                throw new ArgumentException(A.k.oy(56542), A.k.oy(13745));

            return new A.dw(name, identifier, contentClass);
        }
    }
}
