using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Represents a color effect that interprets its 2D ramp image as a 3D image and renders it as a vertical cuboid.
    /// </summary>
    public static class Span2DTo3DEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the <see cref="ColorEffect"/>.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="Span2DTo3DEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "Span2DTo3DEffect",
            "Torverex.Span2DTo3DEffect@5.3.0",
            "A color effect that interprets its ramp image as a 3D image and renders it as a flat vertical plane of adjustable size.",
            RatioAdaptable.Class,
            (IEnumerable<ContentObjectPropertyDescriptor>)null);

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that is a <see cref="Span2DTo3DEffect"/>.
        /// </summary>
        /// <param name="name">The content class name</param>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="description">The content class description</param>
        /// <param name="baseClass">The base content class used for inheritance</param>
        /// <param name="effectPropertyType">The content property type</param>
        /// <returns>A <see cref="ContentClass"/> that is a <see cref="Span2DTo3DEffect"/>.</returns>
        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType)
        {
            // The effect slot is the only property added here. Ratio comes from RatioAdaptable.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                baseClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[] {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, PropertyDescriptions.Span2DTo3DEffect_Effect, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()), // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="Span2DTo3DEffect"/>.
        /// </summary>
        /// <param name="name">The content object type name</param>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="Span2DTo3DEffect"/>.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // CreateType only accepts classes derived from Span2DTo3DEffect.Class.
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
            /// Objects of any other type fall back to the base description.
            /// </summary>
            public override string DescribeShort(DesignTimeContentObject spec)
            {
                if (spec.Type == this)
                {
                    // The slot summary is placed inside a fixed sentence, for example ": 1 px
                    // wide, 8 px depth vertical plane" when the summary reads "8".
                    return ": 1 px wide, " + DescribeSlotShort(spec.FindPropertyByIdentifier(Span2DTo3DEffect.PropertyNameEffect)) + " px depth vertical plane";
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
