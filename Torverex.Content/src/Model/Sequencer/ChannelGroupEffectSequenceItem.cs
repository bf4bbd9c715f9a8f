/*
 * Defines the root class of channel group sequence items and the builder that every 2D and 3D item
 * class goes through. Each built class starts with a design-time-only Target string and a
 * full-access Effect reference, followed by any extra properties the caller gives. Each built
 * class is placed under Class and, when one is given, under a further base class as well.
 */
using System;
using System.Collections.Generic;

using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.IntensityEffects;
using Torverex.Content.Model.RgbwEffects;
using Torverex.Scripting.Compatibility;


namespace Torverex.Content.Model.Sequencer
{
    public static class ChannelGroupEffectSequenceItem
    {
        public static readonly String PropertyEffect;
        /// <summary>
        /// Design-time-only access with a null initial value.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyTarget;

        public static readonly ContentClass Class;

        static ChannelGroupEffectSequenceItem()
        {
			PropertyEffect = "Effect";
			PropertyTarget = new StringPropertyDescriptor("Torverex.ChannelGroupEffect3DSequenceItem.Target", "ChannelGroupEffect3DSequenceItem.Target", ContentObjectPropertyAccess.DesignTimeOnly, null, "ChannelGroupEffect3DSequenceItem.Target");
            // Derives from SequenceItem.Class.
            Class = new ContentClass("Channel Group Effect Sequence Item", "Torverex.ChannelGroupEffectSequenceItem", "ChannelGroupEffectSequenceItem.Class", SequenceItem.Class);
        }

        /// <summary>
        /// Overload for callers without an extra base class. It forwards null, which selects the
        /// single-parent constructor below.
        /// </summary>
        public static ContentClass CreateClass(String name, String identifier, String description, ObjectRefPropertyType effectPropertyType, IEnumerable<ContentObjectPropertyDescriptor> additionalProperties)
        {
            return CreateClass(name, identifier, description, null, effectPropertyType, additionalProperties);
        }

        public static ContentClass CreateClass(String name, String identifier, String description, ContentClass baseClass, ObjectRefPropertyType effectPropertyType, IEnumerable<ContentObjectPropertyDescriptor> additionalProperties)
        {
            // The capacity of 32 only presizes the list; more properties still fit.
            var properties = new List<ContentObjectPropertyDescriptor>(32);

            // AddAttributes is called on the shared Target descriptor on every call, once per
            // built class.
            properties.Add(PropertyTarget.AddAttributes(new ContentObjectPropertyTimelineRepresentedAttribute()));
            properties.Add(new ObjectRefPropertyDescriptor(PropertyEffect, ContentObjectPropertyAccess.FullAccess, effectPropertyType,
                                                "ChannelGroupEffect3DSequenceItem.Effect", null)
                .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()));

			// Null additional properties are allowed and give a class with only Target and Effect.
			if (additionalProperties != null)
            {
                properties.AddRange(additionalProperties);
            }

            // When a base class such as ChannelGroupEffect2DSequenceItem.Class is given, the new
            // class gets both Class and that base; otherwise it gets only Class.
            if (baseClass != null)
            {
                return new ContentClass(name, identifier, description, Class, baseClass, properties);
            }
            else
            {
                return new ContentClass(name, identifier, description, Class, properties);
            }
        }
    }
}
