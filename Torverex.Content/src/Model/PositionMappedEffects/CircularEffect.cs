using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Represents a color effect that forms a circular shape.
    /// </summary>
    public static class CircularEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the <see cref="ColorEffect"/>.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="CircularEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "CircularEffect",
            "Torverex.CircularEffect@5.3.0",
            "A color effect that forms a circular shape of adjustable size. In the interior, the effect combines thte 'Effect' with a color. The exterior of the shape may also be drawn with the interior color. Otherwise, the 'Effect' is visible everywhere outside the shape.",
            RatioAdaptable.Class,
            (IEnumerable<ContentObjectPropertyDescriptor>)null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the bool property that 
        /// is used to determine if the exterior of the shape is drawn with the interior color.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFillExterior = new BoolPropertyDescriptor(
                "FillExterior", ContentObjectPropertyAccess.FullAccess, true, PropertyDescriptions.CircularEffect_FillExterior, null);

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that is a <see cref="CircularEffect"/>.
        /// </summary>
        /// <param name="name">The content class name</param>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="description">The content class description</param>
        /// <param name="baseClass">The base content class used for inheritance</param>
        /// <param name="effectPropertyType">The content property type</param>
        /// <returns>A <see cref="ContentClass"/> that is a <see cref="CircularEffect"/>.</returns>
        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType)
        {
            // The class inherits both from the CircularEffect base, which brings in the ratio
            // property, and from the render effect class passed in. It adds the effect slot and
            // FillExterior.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                baseClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, PropertyDescriptions.CircularEffect_Effect, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyFillExterior.AddAttributes(new ContentObjectPropertyInspectableAttribute()) // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="CircularEffect"/>.
        /// </summary>
        /// <param name="name">The content object type name</param>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="CircularEffect"/>.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // CreateType only accepts classes derived from CircularEffect.Class, which keeps the
            // effect slot lookup in DescribeShort valid.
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
            /// Objects of any other type than this exact one are described by the base
            /// implementation.
            /// </summary>
            public override string DescribeShort(DesignTimeContentObject spec)
            {
                if (spec.Type == this)
                {
                    // The summary is taken from the slot named by PropertyNameEffect, so it
                    // depends on CreateClass registering that same identifier.
                    return ": " + DescribeSlotShort(spec.FindPropertyByIdentifier(CircularEffect.PropertyNameEffect));
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
