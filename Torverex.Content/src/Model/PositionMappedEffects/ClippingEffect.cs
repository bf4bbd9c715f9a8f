using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Represents a color effect that clips parts of a mapped effect.
    /// </summary>
    public static class ClippingEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the <see cref="ColorEffect"/>.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="ClippingEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "ClippingEffect",
            "Torverex.ClippingEffect@5.3.0",
            "A color effect that clips parts of another color effect.",
            (IEnumerable<ContentObjectPropertyDescriptor>)null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the double property that 
        /// defines the horizontal offset relative to the whole effect.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyOffsetX = new DoublePropertyDescriptor(
            "OffsetX", ContentObjectPropertyAccess.FullAccess, 0, PropertyDescriptions.ClippingEffect_OffsetX, null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the double property that 
        /// defines the vertical offset relative to the whole effect.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyOffsetY = new DoublePropertyDescriptor(
            "OffsetY", ContentObjectPropertyAccess.FullAccess, 0, PropertyDescriptions.ClippingEffect_OffsetY, null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the double property that
        /// defines the horizontal size relative to the whole effect.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertySizeX = new DoublePropertyDescriptor(
           "SizeX", ContentObjectPropertyAccess.FullAccess, 1, PropertyDescriptions.ClippingEffect_SizeX, null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the double property that
        /// defines the vertical size relative to the whole effect.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertySizeY = new DoublePropertyDescriptor(
           "SizeY", ContentObjectPropertyAccess.FullAccess, 1, PropertyDescriptions.ClippingEffect_SizeY, null);

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that is a <see cref="ClippingEffect"/>.
        /// </summary>
        /// <param name="name">The content class name</param>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="description">The content class description</param>
        /// <param name="baseClass">The base content class used for inheritance</param>
        /// <param name="effectPropertyType">The content property type</param>
        /// <returns>A <see cref="ContentClass"/> that is a <see cref="ClippingEffect"/>.</returns>
        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType)
        {
            // The offsets default to 0 and the sizes to 1, so a new clip covers the whole effect
            // until it is edited. No range attribute limits these values in the editor.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                baseClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[] {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, PropertyDescriptions.ClippingEffect_Effect, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyOffsetX.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyOffsetY.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                    PropertySizeX.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                    PropertySizeY.AddAttributes(new ContentObjectPropertyInspectableAttribute()) // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="ClippingEffect"/>.
        /// </summary>
        /// <param name="name">The content object type name</param>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="ClippingEffect"/>.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // CreateType only accepts classes derived from ClippingEffect.Class, so Type always
            // has an "Effect" slot to describe.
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
            /// The slot summary applies only when the object's type is this exact instance.
            /// </summary>
            public override string DescribeShort(DesignTimeContentObject spec)
            {
                if (spec.Type == this)
                {
                    // The short text is ": " plus the summary of the clipped effect.
                    return ": " + DescribeSlotShort(spec.FindPropertyByIdentifier(ClippingEffect.PropertyNameEffect));
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
