using System;

using Torverex.Base.Collections;
using Torverex.Content.Model.Animation;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Provides properties for effect layers.
    /// </summary>
    public static class EffectLayer
    {
        // Property name

        /// <summary>
        /// Gets the name of the <see cref="ContentObjectPropertyDescriptor{TDesignTimeValue,TRuntimeValue}"/> for the effect reference.
        /// 
        /// The name of the property is refined in other atoms.
        /// </summary>
        public static string PropertyNameEffect;

        // Property descriptions

        /// <summary>
        /// Gets the <see cref="TimePropertyDescriptor"/> for the <see cref="Torverex.Content.Model.SequenceItem.PropertyStart"/>.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyStart =
            new TimePropertyDescriptor(
                "Start", 
                "Start", 
                ContentObjectPropertyAccess.FullAccess, 
                0, 
                "Specifies when the item plays (in Media Time).");

        /// <summary>
        /// Gets the <see cref="TimePropertyDescriptor"/> for the <see cref="Torverex.Content.Model.SequenceItem.PropertyLength"/>.
        /// </summary>
        public static readonly TimePropertyDescriptor PropertyLength =
            new TimePropertyDescriptor(
                "Length",
                "Length",
                ContentObjectPropertyAccess.FullAccess,
                10000000L, 
                "Specifies the length of the item on the Timeline (in Media Time).");

        /// <summary>
        /// Gets the <see cref="BoolPropertyDescriptor"/> for the <see cref="Torverex.Content.Model.SequenceItem.PropertyIsEnabled"/>.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsEnabled =
            new BoolPropertyDescriptor(
                "IsEnabled",
                "Is Enabled",
                ContentObjectPropertyAccess.FullAccess,
                true,
                "If TRUE, the effect layer is enabled.");

        // Class

        /// <summary>
        /// Gets the class for an effect layer.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("EffectLayer",
                             "921B6FE8-8C9E-46dd-AF9B-3A90A02E143B",
                             "Base class for an effect layer track.",
                             PropertyAnimator.Class);

        // Type helper methods

        /// <summary>
        /// Creates an effect layer class with the specified name and identifier.
        /// </summary>
        public static ContentClass CreateClass(string name, string identifier, string description, ObjectRefPropertyType effectPropertyType)
        {
            // The new class derives from Class and declares the Effect reference plus Start,
            // Length and IsEnabled; Start and Length get a 0 to long.MaxValue range, so negative
            // times are rejected by the range attribute.
            return new ContentClass(
                name,
                identifier,
                description,
                Class,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(
                        "Effect",
                        ContentObjectPropertyAccess.FullAccess,
                        effectPropertyType,
                        "Specifies the media asset to control.")
                    .AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),
                    PropertyStart.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                    PropertyLength.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(0L, long.MaxValue)),
                    PropertyIsEnabled.AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute() )
                });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> with the custom <see cref="ContentClass"/> whose name is specified by <paramref name="name"/>, whose identifier is specified by <paramref name="identifier"/> and the class is <paramref name="contentClass"/>.
        /// </summary>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // Only classes derived from EffectLayer.Class are accepted, so every type built here
            // carries the Effect, Start, Length and IsEnabled properties that the effect layer
            // expects.
            if (!contentClass.IsKindOf(Class))
            {
                // The message is a resource-style key rather than display text.
                throw new ArgumentException("A1661_CannotCreateTypeWithoutCorrectClass");
            }

            // The caller's name and identifier are used as given; uniqueness is not checked here.
            return new ContentObjectType(name, identifier, contentClass);
        }
    }
}
