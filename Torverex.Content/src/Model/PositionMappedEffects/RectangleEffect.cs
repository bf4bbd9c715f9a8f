using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Represents a color effect that fills a rectangle with a color.
    /// </summary>
    public static class RectangleEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the <see cref="ColorEffect"/>.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";
        
        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the property that determines the rotation of the rectangle.
        /// Counterclockwise rotation is the positive angle case.
        /// </summary>
        public static readonly AnglePropertyDescriptor PropertyRotation = new AnglePropertyDescriptor(
            "Rotation", "Rotation", ContentObjectPropertyAccess.FullAccess, 0, PropertyDescriptions.RectangleEffect_Rotation, null);
        
        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the bool property that 
        /// is used to determine if the exterior of the rectangle is drawn with the interior color.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFillExterior = new BoolPropertyDescriptor(
                "PropertyFillExterior", "FillExterior", ContentObjectPropertyAccess.FullAccess, true, PropertyDescriptions.RectangleEffect_FillExterior, null);

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="RectangleEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "RectangleEffect",
            "Torverex.RectangleEffect@5.3.0",
            "A color effect that forms a rectangular shape of adjustable size and position. In the interior, the effect combines the 'Effect' with a color. The exterior of the shape may also be drawn with the interior color. Otherwise, the 'Effect' is visible everywhere outside the shape.",
            RatioAdaptable.Class,
            (IEnumerable<ContentObjectPropertyDescriptor>)null);

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that is a <see cref="RectangleEffect"/>.
        /// </summary>
        /// <param name="name">The content class name</param>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="description">The content class description</param>
        /// <param name="baseClass">The base content class used for inheritance</param>
        /// <param name="effectPropertyType">The content property type</param>
        /// <returns>A <see cref="ContentClass"/> that is a <see cref="RectangleEffect"/>.</returns>
        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType)
        {
            // Rotation defaults to 0, and positive angles turn counterclockwise. FillExterior
            // defaults to true.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                baseClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[] {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, PropertyDescriptions.RectangleEffect_Effect, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyRotation.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyFillExterior.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="RectangleEffect"/>.
        /// </summary>
        /// <param name="name">The content object type name</param>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="RectangleEffect"/>.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // CreateType only accepts classes derived from RectangleEffect.Class.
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
                    // The short text is ": " plus the summary of the effect drawn in the
                    // rectangle.
                    return ": " + DescribeSlotShort(spec.FindPropertyByIdentifier(RectangleEffect.PropertyNameEffect));
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
