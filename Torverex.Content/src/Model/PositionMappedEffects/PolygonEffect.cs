using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Represents a color effect that fills a polygon with a color.
    /// </summary>
    public static class PolygonEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the <see cref="ColorEffect"/>.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";
        
        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the property that determines the polygon's number of sides.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertySideCount = new IntPropertyDescriptor(
            "SideCount", "SideCount", ContentObjectPropertyAccess.FullAccess, 3, PropertyDescriptions.PolygonEffect_SideCount, null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the property that determines the polygon's rotation angle, in rad.
        /// </summary>
        public static readonly AnglePropertyDescriptor PropertyRotation = new AnglePropertyDescriptor(
            "Rotation", "Rotation", ContentObjectPropertyAccess.FullAccess, 0, PropertyDescriptions.PolygonEffect_Rotation, null);
        
        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the bool property that 
        /// is used to determine if the exterior of the polygon is drawn with the interior color.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFillExterior = new BoolPropertyDescriptor(
                "PropertyFillExterior", "FillExterior", ContentObjectPropertyAccess.FullAccess, true, PropertyDescriptions.PolygonEffect_FillExterior, null);

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="PolygonEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "PolygonEffect",
            "Torverex.PolygonEffect@5.3.0",
            "A color effect that forms an n-sided polygon shape of adjustable rotation. In the interior, the effect combines the 'Effect' with a color. The exterior of the shape may also be drawn with the interior color. Otherwise, the 'Effect' is visible everywhere outside the shape.",
            RatioAdaptable.Class,
            (IEnumerable<ContentObjectPropertyDescriptor>)null);

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that is a <see cref="PolygonEffect"/>.
        /// </summary>
        /// <param name="name">The content class name</param>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="description">The content class description</param>
        /// <param name="baseClass">The base content class used for inheritance</param>
        /// <param name="effectPropertyType">The content property type</param>
        /// <returns>A <see cref="ContentClass"/> that is a <see cref="PolygonEffect"/>.</returns>
        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType)
        {
            // The editor limits SideCount to the range 3 to 100, and its default of 3 sits at the
            // low end. Rotation defaults to 0, and the exterior is filled by default.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                baseClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[] {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, PropertyDescriptions.PolygonEffect_Effect, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()), // We want to be able to show/edit this property in the UI
                    PropertySideCount.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(3, 100)), // We want to be able to show/edit this property in the UI
                    PropertyRotation.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyFillExterior.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="PolygonEffect"/>.
        /// </summary>
        /// <param name="name">The content object type name</param>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="PolygonEffect"/>.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // CreateType only accepts classes derived from PolygonEffect.Class, so the effect slot
            // is present.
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
            /// Objects of a type other than this exact one fall back to the base description.
            /// </summary>
            public override string DescribeShort(DesignTimeContentObject spec)
            {
                if (spec.Type == this)
                {
                    // The short text is ": " plus the summary of the effect inside the polygon.
                    return ": " + DescribeSlotShort(spec.FindPropertyByIdentifier(PolygonEffect.PropertyNameEffect));
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
