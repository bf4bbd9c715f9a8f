using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Data.Arrangement;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Sequencer.ContentModel;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content class <see cref="ChannelGroupEffectSequenceItem"/>.</summary>
    public static class ChannelGroupEffectSequenceItem
    {
        /// <summary>Name of the <see cref="IEffect"/> property of the <see cref="Class"/>.</summary>
        public static readonly string PropertyEffect = "Effect";

        /// <summary>The target property of the <see cref="Class"/>.</summary>
        public static readonly StringPropertyDescriptor PropertyTarget =
            new StringPropertyDescriptor(
                "Target", "Target", ContentObjectPropertyAccess.GetOnly, null, "Target", null);

        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "ChannelGroupEffectSequenceItem", "Effects.Model.Sequencer.ChannelGroupEffectSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group + " " +
                MetaInfo.Torverex.WordEffect + " " + MetaInfo.Torverex.WordContent,
            SequenceItem.Class, null, null);


        /// <summary>Creates a class.</summary>
        /// <param name="name">The name of the class.</param>
        /// <param name="identifier">The identifier of the class.</param>
        /// <param name="description">The description of the class.</param>
        /// <param name="effectPropertyType">The type of the properties <see cref="PropertyEffect"/>.</param>
        /// <param name="additionalProperties">Additional properties or <c>null</c>.</param>
        /// <returns>Returns the created class.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/>, <paramref name="identifier"/> or <paramref name="effectPropertyType"/> is <c>null</c>.</exception>
        public static ContentClass CreateClass(
            string name,
            string identifier,
            string description,
            ObjectRefPropertyType effectPropertyType,
            IEnumerable<ContentObjectPropertyDescriptor> additionalProperties)
        {
            // Passing null as the base class makes the other overload build a class derived from
            // Class alone.
            return CreateClass(name, identifier, description, null, effectPropertyType, additionalProperties);
        }

        /// <summary>Creates a class.</summary>
        /// <param name="name">The name of the class.</param>
        /// <param name="identifier">The identifier of the class.</param>
        /// <param name="description">The description of the class.</param>
        /// <param name="baseClass">The base class.</param>
        /// <param name="effectPropertyType">The type of the properties <see cref="PropertyEffect"/>.</param>
        /// <param name="additionalProperties">Additional properties or <c>null</c>.</param>
        /// <returns>Returns the created class.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/>, <paramref name="identifier"/> or <paramref name="effectPropertyType"/> is <c>null</c>.</exception>
        public static ContentClass CreateClass(
            string name,
            string identifier,
            string description,
            ContentClass baseClass,
            ObjectRefPropertyType effectPropertyType,
            IEnumerable<ContentObjectPropertyDescriptor> additionalProperties)
        {
            // Target comes first and Effect second, ahead of any additional properties, so callers
            // relying on descriptor order see those two before their own.
            List<ContentObjectPropertyDescriptor> descriptors = new List<ContentObjectPropertyDescriptor>(32);

            // Target is get-only and shown on the timeline but not marked inspectable, so it
            // cannot be edited in the inspector.
            descriptors.Add(PropertyTarget.AddAttributes(new ContentObjectPropertyTimelineRepresentedAttribute()));

            // A fresh Effect descriptor is built per call because its reference type differs for
            // each derived class, unlike the shared Target descriptor.
            descriptors.Add(
                new ObjectRefPropertyDescriptor(
                    PropertyEffect, ContentObjectPropertyAccess.All, effectPropertyType, MetaInfo.Torverex.WordEffect, null)
                    .AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()));

            // Null means no extra properties; an empty sequence has the same effect.
            if (additionalProperties != null)
            {
                descriptors.AddRange(additionalProperties);
            }

            // The two constructors differ only in whether a second base class is passed, so a null
            // baseClass must not reach the constructor that takes one.
            if (baseClass != null)
            {
                return new ContentClass(name, identifier, description, Class, baseClass, descriptors, null);
            }

            return new ContentClass(name, identifier, description, Class, descriptors, null);
        }
    }
}
