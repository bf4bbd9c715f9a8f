using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Represents a color effect that flips a mapped effect horizontally and/or vertically.
    /// </summary>
    public static class FlipEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the <see cref="ColorEffect"/>.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="FlipEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "FlipEffect",
            "Torverex.FlipEffect@5.3.0",
            "A color effect that flips its ramp image.",
            (IEnumerable<ContentObjectPropertyDescriptor>)null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the bool property that defines
        /// if the effect should be flipped horizontally.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFlipHorizontally = new BoolPropertyDescriptor(
            "FlipHorizontally", ContentObjectPropertyAccess.FullAccess, false, PropertyDescriptions.FlipEffect_FlipHorizontally, null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the bool property that defines
        /// if the effect should be flipped vertically.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFlipVertically = new BoolPropertyDescriptor(
            "FlipVertically", ContentObjectPropertyAccess.FullAccess, false, PropertyDescriptions.FlipEffect_FlipVertically, null);

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that is a <see cref="FlipEffect"/>.
        /// </summary>
        /// <param name="name">The content class name</param>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="description">The content class description</param>
        /// <param name="baseClass">The base content class used for inheritance</param>
        /// <param name="effectPropertyType">The content property type</param>
        /// <returns>A <see cref="ContentClass"/> that is a <see cref="FlipEffect"/>.</returns>
        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType)
        {
            // Both flip flags default to false, so a new FlipEffect passes its image through
            // unchanged until a flag is set.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                baseClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[] {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, PropertyDescriptions.FlipEffect_Effect, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyFlipHorizontally.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyFlipVertically.AddAttributes(new ContentObjectPropertyInspectableAttribute()) // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="FlipEffect"/>.
        /// </summary>
        /// <param name="name">The content object type name</param>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="FlipEffect"/>.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // CreateType only accepts classes derived from FlipEffect.Class.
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
            /// Objects whose type is not exactly this one get the base description.
            /// </summary>
            public override string DescribeShort(DesignTimeContentObject spec)
            {
                if (spec.Type == this)
                {
                    // The short text is ": " plus the summary of the flipped effect.
                    return ": " + DescribeSlotShort(spec.FindPropertyByIdentifier(FlipEffect.PropertyNameEffect));
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
