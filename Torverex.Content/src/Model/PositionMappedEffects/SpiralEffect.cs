using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;

namespace Torverex.Content.Model.PositionMappedEffects
{
    /// <summary>
    /// Represents a color effect that fills a spiral shape with a color.
    /// </summary>
    public static class SpiralEffect
    {
        /// <summary>
        /// Determines the name of the property that refers to the <see cref="ColorEffect"/>.
        /// </summary>
        public static string PropertyNameEffect = "Effect";
        
        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the property that determines the number of spiral
        /// windings that are enclosed in an area with the absolute size 1, the 'Radius'.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyCycles = new DoublePropertyDescriptor(
            "Cycles", ContentObjectPropertyAccess.FullAccess, 0, "Determines the number of spiral windings that are enclosed in an area with the absolute size 1, the 'Radius'.", null);

        /// <summary>
        /// Defines the <see cref="ContentPropertyDescriptor"/> of the property that determines the horizontal and vertical
        /// space used by the spiral in absolute units which are independent of the dimensions.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyRadius = new DoublePropertyDescriptor(
            "Radius", ContentObjectPropertyAccess.FullAccess, 1, "Determines the horizontal and vertical space used by the spiral in absolute units which are independent of the dimensions.", null);

        /// <summary>
        /// The <see cref="ContentClass"/> for <see cref="SpiralEffect"/>s.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "SpiralEffect",
            "Torverex.SpiralEffect@5.3.0",
            "A color effect that creates a spiral shape of adjustable dimensions and density. The inside of the shape is filled with the 'Effect'. Outside the shape, an empty pixel is returned.",
            RatioAdaptable.Class,
            (IEnumerable<ContentObjectPropertyDescriptor>)null);

        /// <summary>
        /// Creates a <see cref="ContentClass"/> that is a <see cref="SpiralEffect"/>.
        /// </summary>
        /// <param name="name">The content class name</param>
        /// <param name="identifier">The content class identifier</param>
        /// <param name="description">The content class description</param>
        /// <param name="baseClass">The base content class used for inheritance</param>
        /// <param name="effectPropertyType">The content property type</param>
        /// <returns>A <see cref="ContentClass"/> that is a <see cref="SpiralEffect"/>.</returns>
        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType)
        {
            // The slot is registered under the literal "Effect" rather than PropertyNameEffect,
            // and DescribeShort looks it up by the same literal. Cycles defaults to 0 and Radius
            // to 1.
            return new ContentClass(name, identifier, description,
                Class, /* the new class inherits from the base class */
                baseClass, /* the content class for the corresponding render effects */
                new ContentObjectPropertyDescriptor[] {
                    new ObjectRefPropertyDescriptor("Effect", "Effect", ContentObjectPropertyAccess.FullAccess, effectPropertyType, "Determines the color effect that fills the spiral", null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyCycles.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                    PropertyRadius.AddAttributes(new ContentObjectPropertyInspectableAttribute()), // We want to be able to show/edit this property in the UI
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> that is a <see cref="SpiralEffect"/>.
        /// </summary>
        /// <param name="name">The content object type name</param>
        /// <param name="identifier">The content object type identifier</param>
        /// <param name="contentClass">The content class for which to create the object type</param>
        /// <returns>A <see cref="ContentObjectType"/> that is a <see cref="SpiralEffect"/>.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // CreateType only accepts classes derived from SpiralEffect.Class.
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
                    // The literal here must stay equal to the identifier registered in
                    // CreateClass, or the slot will not be found.
                    return ": " + DescribeSlotShort(spec.FindPropertyByIdentifier("Effect"));
                }
                else
                {
                    return base.DescribeShort(spec);
                }
            }
        }
    }
}
