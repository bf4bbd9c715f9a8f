/*
 * Describes a fade intensity effect. A shared Class holds two HDR intensity properties: a start
 * that defaults to 0 and a stop that defaults to 1. The 1D, 2D and 3D classes combine Class with
 * the render-effect class of matching dimension. Each object type is made by CreateType, which
 * rejects any class that is not a kind of Class. Fields initialize in textual order, so the
 * descriptors come before Class, Class comes before the dimension classes, and those come before
 * the types.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Res = Torverex.OldRenderEngine.ResBinder;
using ResBinder = Torverex.OldRenderEngine.Effects.Model.ResBinder;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects.Effects
{
    public static class FadeIntensityEffect
    {
        public static readonly HdrIntensityPropertyDescriptor PropertyStartintensity = new HdrIntensityPropertyDescriptor(
           PropertyNames.EffectStartIntensity,
           ContentObjectPropertyAccess.ReadWriteDisk,
           new HdrIntensity(0.0f),
           Res.prop_EffectStartIntensityDescription);

        public static readonly HdrIntensityPropertyDescriptor PropertyStopintensity = new HdrIntensityPropertyDescriptor(
           PropertyNames.EffectStopIntensity,
           ContentObjectPropertyAccess.ReadWriteDisk,
           new HdrIntensity(1.0f),
           Res.prop_EffectStopIntensityDescription);

        public static readonly ContentClass Class = new ContentClass(
          ContentClassNames.FadeIntensityEffect,
          ContentClassDisplayNames.FadeIntensityEffect,
          ResBinder.cls_FadeIntensityEffect,
           new ContentObjectPropertyDescriptor[] {
               PropertyStartintensity.AddAttributes(new ContentObjectPropertyInspectableAttribute()), 
               PropertyStopintensity.AddAttributes(new ContentObjectPropertyInspectableAttribute()), 
           },
           null
           );

        public static readonly ContentClass Class1D = new ContentClass(
            ContentClassNames.FadeIntensityEffect1D,
            ContentClassDisplayNames.FadeIntensityEffect1D,
            ResBinder.cls_FadeIntensityEffect1D,
            Class,
            IntensityEffectContentClasses.RenderEffect1D,
            null,
            null);

        public static readonly ContentClass Class2D = new ContentClass(
            ContentClassNames.FadeIntensityEffect2D,
            ContentClassDisplayNames.FadeIntensityEffect2D,
            ResBinder.cls_FadeIntensityEffect2D,
            Class,
            IntensityEffectContentClasses.RenderEffect2D,
            null,
            null);

        public static readonly ContentClass Class3D = new ContentClass(
            ContentClassNames.FadeIntensityEffect3D,
            ContentClassDisplayNames.FadeIntensityEffect3D,
            ResBinder.cls_FadeIntensityEffect3D,
            Class,
            IntensityEffectContentClasses.RenderEffect3D,
            null,
            null);

        public static readonly ContentObjectType Type1D = CreateType(
           ContentClassNames.FadeIntensityEffect1D,
           ContentClassDisplayNames.FadeIntensityEffect1D,
           Class1D);

        public static readonly ContentObjectType Type2D = CreateType(
         ContentClassNames.FadeIntensityEffect2D,
         ContentClassDisplayNames.FadeIntensityEffect2D,
         Class2D);

        public static readonly ContentObjectType Type3D = CreateType(
         ContentClassNames.FadeIntensityEffect3D,
         ContentClassDisplayNames.FadeIntensityEffect3D,
         Class3D);

        /// <summary>
        /// Keeps an object type from being paired with an unrelated class: Class1D is built from
        /// Class, so IsKindOf(Class) is true and the type is created, while a class not derived
        /// from Class throws ArgumentException naming contentClass.
        /// </summary>
        private static ContentObjectType CreateType(string name, string displayName, ContentClass contentClass)
        {
            if (!contentClass.IsKindOf(Class))
            {
                throw new System.ArgumentException(
                    "Content class is not assignment compatible.", "contentClass");
            }

            return new ContentObjectType(name, displayName, contentClass);
        }
    }
}
