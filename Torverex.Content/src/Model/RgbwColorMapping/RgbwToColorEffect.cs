using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.RgbwEffects;

namespace Torverex.Content.Model.RgbwColorMapping
{
    /// <summary>
    /// Represents a color effect that transforms an <see cref="RgbwRenderEffect1D"/> into a color effect.
    /// </summary>
    public static class RgbwToColorEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the RGBW render effect.
        /// </summary>
        public static readonly string PropertyNameEffect;

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="RgbwToColorEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="RgbwToColorEffect"/>s with 1D content type.
        /// </summary>
        public static readonly ContentClass Class1D;

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="RgbwToColorEffect"/>s with 2D content type.
        /// </summary>
        public static readonly ContentClass Class2D;

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="RgbwToColorEffect"/>s with 3D content type.
        /// </summary>
        public static readonly ContentClass Class3D;

        /// <summary>
        /// The <see cref="ContentObjectType"/> for <see cref="RgbwToColorEffect"/>s with 1D content type.
        /// </summary>
        public static readonly ContentObjectType Type1D;

        /// <summary>
        /// The <see cref="ContentObjectType"/> for <see cref="RgbwToColorEffect"/>s with 2D content type.
        /// </summary>
        public static readonly ContentObjectType Type2D;

        /// <summary>
        /// The <see cref="ContentObjectType"/> for <see cref="RgbwToColorEffect"/>s with 3D content type.
        /// </summary>
        public static readonly ContentObjectType Type3D;

        /// <summary>
        /// All static fields are assigned here in one constructor, so their order is explicit:
        /// Class must exist before CreateClass runs, and each ClassND must exist before the
        /// matching CreateType runs.
        /// </summary>
        static RgbwToColorEffect()
        {
            // CreateClass registers the effect slot under this identifier, and DescribeShort looks
            // it up by the same string, so renaming it changes both the slot and its lookup.
            PropertyNameEffect = "Effect";

            // The base class has no properties of its own. Every dimension-specific class inherits
            // from it, and CreateType rejects any class that does not.
            Class = new ContentClass(
                "RgbwToColorEffect",
                "Torverex.RgbwToColorEffect@5.3.0",
                "A color effect that creates a color effect from a 1D or 2D RGBW render effect",
                (IEnumerable<ContentObjectPropertyDescriptor>)null);

            // The 1D variant takes its second parent from the 1D render effect class and restricts
            // its slot to 1D RGBW render effects.
            Class1D = CreateClass(
                "RgbwToColorEffect1D",
                "Torverex.RgbwToColorEffect1D@5.3.0",
                "A Color effect that creates a color effect from a 1D RGBW render effect",
                ColorEffectContentClasses.RenderEffect1D,
                RgbwEffectPropertyTypes.RenderEffect1D);

            // The 2D variant mirrors the 1D one, with the render effect class and slot type both
            // switched to 2D.
            Class2D = CreateClass(
                "RgbwToColorEffect2D",
                "Torverex.RgbwToColorEffect2D@5.3.0",
                "A color effect that creates a color effect from a 2D RGBW render effect",
                ColorEffectContentClasses.RenderEffect2D,
                RgbwEffectPropertyTypes.RenderEffect2D);

            // The 3D variant follows the same pattern, with both arguments switched to 3D.
            Class3D = CreateClass(
                "RgbwToColorEffect3D",
                "Torverex.RgbwToColorEffect3D@5.3.0",
                "A color effect that creates a color effect from a 3D RGBW render effect",
                ColorEffectContentClasses.RenderEffect3D,
                RgbwEffectPropertyTypes.RenderEffect3D);

            // CreateType is passed the class built for the same dimension, so each type's
            // identifier matches the identifier of its class.
            Type1D = CreateType(
                "RgbwToColorEffect1D",
                "Torverex.RgbwToColorEffect1D@5.3.0",
                Class1D);

            Type2D = CreateType(
                "RgbwToColorEffect2D",
                "Torverex.RgbwToColorEffect2D@5.3.0",
                Class2D);

            Type3D = CreateType(
                "RgbwToColorEffect3D",
                "Torverex.RgbwToColorEffect3D@5.3.0",
                Class3D);
        }

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that represents the properties of this <see cref="RgbwToColorEffect"/>.
        /// </summary>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="name">The content class name</param>
        /// <param name="description">The content class description</param>
        /// <param name="renderEffectContentClass">The <see cref="ContentClass"/> of the <see cref="RenderEffect1D"/></param>
        /// <param name="effectPropertyType">The <see cref="ContentPropertyType"/> of the property that defines the input <see cref="RenderEffect1D"/></param>
        /// <returns>A <see cref="ContentClass"/> that represents the properties of this <see cref="RgbwToColorEffect"/>.</returns>
        static ContentClass CreateClass(string name, string identifier, string description, ContentClass renderEffectContentClass, ObjectRefPropertyType effectPropertyType)
        {
            // The new class has two parents, the RGBW-to-color base and the render effect class
            // for its dimension. Its only property is the effect slot, and the property type
            // decides which source dimension it can hold.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                renderEffectContentClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[] {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, PropertyDescriptions.RgbwToColorEffect_Effect, null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()) // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="RgbwToColorEffect"/>.
        /// </summary>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="name">The content object type name</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="RgbwToColorEffect"/>.</returns>
        static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // This rejects any class outside the base hierarchy, so a Type always carries a class
            // that defines the effect slot DescribeShort reads.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("Content class must be kind of " + Class.Name + ".", "contentClass");
            }

            return new Type(name, identifier, contentClass);
        }

        sealed class Type : ContentObjectType
        {
            public Type(string name, string identifier, ContentClass contentClass)
                : base(name, identifier, contentClass)
            {
            }

            /// <summary>
            /// Only objects whose type is exactly this one get the slot summary. Derived or other
            /// types fall back to the base description.
            /// </summary>
            public override string DescribeShort(DesignTimeContentObject spec)
            {
                if (spec.Type == this)
                {
                    // The short description is ": " followed by the summary of the wrapped effect
                    // slot.
                    return ": " + DescribeSlotShort(spec.FindPropertyByIdentifier(RgbwToColorEffect.PropertyNameEffect));
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
