/*
 * Defines the Colorize effect model: a root content class plus 1D, 2D and 3D variants, the object
 * types built from those variants, and the property descriptors the variants expose. Each variant
 * has a gradient property and a reference to an intensity effect of the same dimension. Static
 * readonly initializers run in textual order. The descriptors and Class are therefore set before
 * CreateClass reads them, and each Class field is set before the matching Type field passes it to
 * CreateObjectType. Moving a line above a field it reads would hand a null field to these helpers.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using System;
namespace Torverex.OldRenderEngine.Effects.Model.ColorIntensityMapping
{
    public static class ColorizeEffect
    {
        /// <summary>
        /// Both names are used by the 1D, 2D and 3D descriptors, so every variant class exposes its
        /// properties under the same identifiers.
        /// </summary>
        public static readonly string PropertyNameGradient = "Gradient";
        public static readonly string PropertyNameEffect = "IntensityEffect";
        /// <summary>
        /// Root class with no parents. CreateClass passes it into every variant, and
        /// CreateObjectType rejects any class that is not a kind of it.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass("Torverex.Model.ColorEffect.Colorize", "ColorizeEffect", "Torverex.Model.RenderEffects.ColorEffect", null, null);
        /// <summary>
        /// Each dimension has its own gradient descriptor. All three are built with identical
        /// arguments and default to ProPhotoGradient.GrayGradient in the Data category.
        /// </summary>
        public static readonly ProPhotoGradientPropertyDescriptor Property1DGradient = new ProPhotoGradientPropertyDescriptor(ColorizeEffect.PropertyNameGradient, ContentObjectPropertyAccess.ReadWrite, ProPhotoGradient.GrayGradient, "Data", null);
        /// <summary>
        /// The referenced type restricts this property to an intensity render effect of one
        /// dimension. That type is the only difference between Property1DEffect, Property2DEffect
        /// and Property3DEffect.
        /// </summary>
        public static readonly ObjectRefPropertyDescriptor Property1DEffect = new ObjectRefPropertyDescriptor(ColorizeEffect.PropertyNameEffect, "Intensity Effect", ContentObjectPropertyAccess.ReadWrite, IntensityEffectPropertyTypes.RenderEffect1D, "Effect Generator", null);
        public static readonly ProPhotoGradientPropertyDescriptor Property2DGradient = new ProPhotoGradientPropertyDescriptor(ColorizeEffect.PropertyNameGradient, ContentObjectPropertyAccess.ReadWrite, ProPhotoGradient.GrayGradient, "Data", null);
        public static readonly ObjectRefPropertyDescriptor Property2DEffect = new ObjectRefPropertyDescriptor(ColorizeEffect.PropertyNameEffect, "Intensity Effect", ContentObjectPropertyAccess.ReadWrite, IntensityEffectPropertyTypes.RenderEffect2D, "Effect Generator", null);
        public static readonly ProPhotoGradientPropertyDescriptor Property3DGradient = new ProPhotoGradientPropertyDescriptor(ColorizeEffect.PropertyNameGradient, ContentObjectPropertyAccess.ReadWrite, ProPhotoGradient.GrayGradient, "Data", null);
        public static readonly ObjectRefPropertyDescriptor Property3DEffect = new ObjectRefPropertyDescriptor(ColorizeEffect.PropertyNameEffect, "Intensity Effect", ContentObjectPropertyAccess.ReadWrite, IntensityEffectPropertyTypes.RenderEffect3D, "Effect Generator", null);
        /// <summary>
        /// Each variant's parent argument is the color render-effect class of its dimension, and
        /// that same class is what CreateClass compares to pick the descriptors.
        /// </summary>
        public static readonly ContentClass Class1D = ColorizeEffect.CreateClass("Torverex.Model.ColorEffect.Colorize1D", "Colorize1DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", ColorEffectContentClasses.RenderEffect1D);
        public static readonly ContentClass Class2D = ColorizeEffect.CreateClass("Torverex.Model.ColorEffect.Colorize2D", "Colorize2DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", ColorEffectContentClasses.RenderEffect2D);
        public static readonly ContentClass Class3D = ColorizeEffect.CreateClass("Torverex.Model.ColorEffect.Colorize3D", "Colorize3DEffect", "Torverex.Model.RenderEffects.ColorEffects.ColorEffectV3", ColorEffectContentClasses.RenderEffect3D);
        /// <summary>
        /// Each type reuses the identifier and name of the class it wraps; for example, Type2D and
        /// Class2D both use Torverex.Model.ColorEffect.Colorize2D.
        /// </summary>
        public static readonly ContentObjectType Type1D = ColorizeEffect.CreateObjectType("Torverex.Model.ColorEffect.Colorize1D", "Colorize1DEffect", ColorizeEffect.Class1D);
        public static readonly ContentObjectType Type2D = ColorizeEffect.CreateObjectType("Torverex.Model.ColorEffect.Colorize2D", "Colorize2DEffect", ColorizeEffect.Class2D);
        public static readonly ContentObjectType Type3D = ColorizeEffect.CreateObjectType("Torverex.Model.ColorEffect.Colorize3D", "Colorize3DEffect", ColorizeEffect.Class3D);
        /// <summary>
        /// Picks the descriptor pair by comparing renderEffect with the three
        /// ColorEffectContentClasses render-effect classes using ==. For example, RenderEffect2D
        /// yields Property2DGradient and Property2DEffect, and any other class returns null.
        /// </summary>
        private static ContentClass CreateClass(string identifier, string name, string category, ContentClass renderEffect)
        {
            if (renderEffect == ColorEffectContentClasses.RenderEffect1D)
            {
                // The gradient gets only the inspectable attribute, while the effect reference is
                // also marked timeline-represented.
                return new ContentClass(identifier, name, category, ColorizeEffect.Class, renderEffect, new ContentObjectPropertyDescriptor[2]
                {
                    ColorizeEffect.Property1DGradient.AddAttributes(new ContentObjectPropertyInspectableAttribute { }),
                    ColorizeEffect.Property1DEffect.AddAttributes(new ContentObjectPropertyInspectableAttribute { }, new ContentObjectPropertyTimelineRepresentedAttribute { })
                }, null);
            }
            if (renderEffect == ColorEffectContentClasses.RenderEffect2D)
            {
                return new ContentClass(identifier, name, category, ColorizeEffect.Class, renderEffect, new ContentObjectPropertyDescriptor[2]
                {
                    ColorizeEffect.Property2DGradient.AddAttributes(new ContentObjectPropertyInspectableAttribute { }),
                    ColorizeEffect.Property2DEffect.AddAttributes(new ContentObjectPropertyInspectableAttribute { }, new ContentObjectPropertyTimelineRepresentedAttribute { })
                }, null);
            }
            if (renderEffect == ColorEffectContentClasses.RenderEffect3D)
            {
                return new ContentClass(identifier, name, category, ColorizeEffect.Class, renderEffect, new ContentObjectPropertyDescriptor[2]
                {
                    ColorizeEffect.Property3DGradient.AddAttributes(new ContentObjectPropertyInspectableAttribute { }),
                    ColorizeEffect.Property3DEffect.AddAttributes(new ContentObjectPropertyInspectableAttribute { }, new ContentObjectPropertyTimelineRepresentedAttribute { })
                }, null);
            }
            return null;
        }
        /// <summary>
        /// Throws ArgumentException naming effectClass for a class outside the Colorize hierarchy;
        /// otherwise it builds a ColorizeEffectObjectType.
        /// </summary>
        private static ContentObjectType CreateObjectType(string identifier, string name, ContentClass effectClass)
        {
            if (!effectClass.IsKindOf(ColorizeEffect.Class))
            {
                throw new ArgumentException("Content class is not based on the Colorize Effect.", "effectClass");
            }
            return new ColorizeEffectObjectType(identifier, name, effectClass);
        }
    }
}
