using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Represents a color effect that rotates a mapped effect.
    /// </summary>
    public static class RotateEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the <see cref="ColorEffect"/>.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";
        
        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the property that determines the rotation of the wrapped <see cref="RenderEffect2D"/>.
        /// Counterclockwise rotation is the positive angle case.
        /// </summary>
        public static readonly AnglePropertyDescriptor PropertyAngle = new AnglePropertyDescriptor(
            "Angle", ContentObjectPropertyAccess.FullAccess, Math.PI / 4, PropertyDescriptions.RotateEffect_Angle, null);

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="RotateEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "RotateEffect",
            "Torverex.RotateEffect@5.3.0",
            "A color effect that rotates its ramp image.",
            (IEnumerable<ContentObjectPropertyDescriptor>)null);

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that is a <see cref="RotateEffect"/>.
        /// </summary>
        /// <param name="name">The content class name</param>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="description">The content class description</param>
        /// <param name="baseClass">The base content class used for inheritance</param>
        /// <param name="effectPropertyType">The content property type</param>
        /// <returns>A <see cref="ContentClass"/> that is a <see cref="RotateEffect"/>.</returns>
        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType)
        {
            // The only property besides the slot is Angle, which defaults to pi/4, so a new
            // RotateEffect is already turned 45 degrees counterclockwise.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                baseClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[] {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, PropertyDescriptions.RotateEffect_Effect, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="RotateEffect"/>.
        /// </summary>
        /// <param name="name">The content object type name</param>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="RotateEffect"/>.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // CreateType only accepts classes derived from RotateEffect.Class.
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
            /// The slot summary applies only to objects of exactly this type.
            /// </summary>
            public override string DescribeShort(DesignTimeContentObject spec)
            {
                if (spec.Type == this)
                {
                    // The short text is ": " plus the summary of the rotated effect.
                    return ": " + DescribeSlotShort(spec.FindPropertyByIdentifier(RotateEffect.PropertyNameEffect));
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
