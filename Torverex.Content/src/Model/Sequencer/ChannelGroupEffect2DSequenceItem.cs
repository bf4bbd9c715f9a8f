/*
 * Supplies the 2D layer of channel group sequence items: a class below
 * ChannelGroupEffectSequenceItem.Class and three inspectable placement properties (position, size
 * and angle). CreateClass hands these properties to ChannelGroupEffectSequenceItem.CreateClass,
 * which places them after the target and effect properties and uses this Class as the extra base.
 * As a result, every 2D item class, such as the color, intensity and RGBW ones, shares the same
 * descriptor instances.
 */
using System;

using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.Scenes;
using Torverex.Scripting.Compatibility;


namespace Torverex.Content.Model.Sequencer
{
    public static class ChannelGroupEffect2DSequenceItem
    {
        /// <summary>
        /// Built once and passed to every CreateClass call, so all 2D item classes share this one
        /// array.
        /// </summary>
        private static readonly ContentObjectPropertyDescriptor[] AdditionalProperties;

        public static readonly ContentClass Class;

        public static readonly Vector2DPropertyDescriptor PropertyPosition;
        public static readonly Vector2DPropertyDescriptor PropertySize;
        public static readonly AnglePropertyDescriptor PropertyAngle;

        /// <summary>
        /// The descriptors are created before AdditionalProperties is built, because AdditionalProperties refers to them. Position
        /// defaults to (0,0), size to (1,1) and the angle to 0.
        /// </summary>
        static ChannelGroupEffect2DSequenceItem()
        {
            // Derives from ChannelGroupEffectSequenceItem.Class. Reading that field runs the
            // parent's static constructor first if it has not yet run.
            Class = new ContentClass("Channel Group Effect 2D Sequence Item", "Torverex.ChannelGroupEffect2DSequenceItem", "ChannelGroupEffect2DSequenceItem.Class", ChannelGroupEffectSequenceItem.Class);
            PropertyPosition = new Vector2DPropertyDescriptor("Torverex.ChannelGroupEffect2DSequenceItem.Position", ContentObjectPropertyAccess.FullAccess, new Vector2D(0, 0), "ChannelGroupEffect2DSequenceItem.Position");
            PropertySize = new Vector2DPropertyDescriptor("Torverex.ChannelGroupEffect2DSequenceItem.Size", ContentObjectPropertyAccess.FullAccess, new Vector2D(1, 1), "ChannelGroupEffect2DSequenceItem.Size");
            PropertyAngle = new AnglePropertyDescriptor("Torverex.ChannelGroupEffect2DSequenceItem.Angle", ContentObjectPropertyAccess.FullAccess, 0, "ChannelGroupEffect2DSequenceItem.Angle");

            AdditionalProperties = new ContentObjectPropertyDescriptor[]
            {
                PropertyPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertySize.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute())
            };
        }

        /// <summary>
        /// effectPropertyType decides which effects the Effect slot accepts; for example,
        /// ColorEffect2DSequenceItem passes ColorEffectPropertyTypes.TransformEffect2D.
        /// </summary>
        public static ContentClass CreateClass(String name, String identifier, String description, ObjectRefPropertyType effectPropertyType)
        {
            return ChannelGroupEffectSequenceItem.CreateClass(name, identifier, description, Class, effectPropertyType, AdditionalProperties);
        }
    }
}
