/*
 * Supplies the 3D layer of channel group sequence items: a class below
 * ChannelGroupEffectSequenceItem.Class and five inspectable placement properties (position, size,
 * pan, tilt and roll). The static constructor creates the descriptors before the array that lists
 * them. CreateClass passes that array to ChannelGroupEffectSequenceItem.CreateClass with this
 * Class as the extra base, so all 3D item classes share these descriptor instances.
 */
using System;

using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.Scenes;
using Torverex.Scripting.Compatibility;


namespace Torverex.Content.Model.Sequencer
{
    public static class ChannelGroupEffect3DSequenceItem
    {
        private static readonly ContentObjectPropertyDescriptor[] AdditionalProperties;

        public static readonly ContentClass Class;

        /// <summary>
        /// Position starts at (0,0,0) and size at (1,1,1), matching the 2D item's defaults with a
        /// third axis added.
        /// </summary>
        public static readonly Vector3DPropertyDescriptor PropertyPosition;
        public static readonly Vector3DPropertyDescriptor PropertySize;
        /// <summary>
        /// Pan, tilt and roll each start at 0 and use their plain names as descriptions.
        /// </summary>
        public static readonly AnglePropertyDescriptor PropertyPan;
        public static readonly AnglePropertyDescriptor PropertyTilt;
        public static readonly AnglePropertyDescriptor PropertyRoll;

        /// <summary>
        /// The descriptors must be assigned before AdditionalProperties, whose initializer calls
        /// AddAttributes on them; a field still null at that point would throw
        /// NullReferenceException.
        /// </summary>
        static ChannelGroupEffect3DSequenceItem()
        {
            Class = new ContentClass("Channel Group Effect 3D Sequence Item", "Torverex.ChannelGroupEffect3DSequenceItem", "ChannelGroupEffect3DSequenceItem.Class", ChannelGroupEffectSequenceItem.Class);
            PropertyPosition = new Vector3DPropertyDescriptor("Torverex.ChannelGroupEffect2DSequenceItem.Position", ContentObjectPropertyAccess.FullAccess, new Vector3D(0, 0, 0), "ChannelGroupEffect2DSequenceItem.Position");
            PropertySize = new Vector3DPropertyDescriptor("Torverex.ChannelGroupEffect2DSequenceItem.Size", ContentObjectPropertyAccess.FullAccess, new Vector3D(1, 1, 1), "ChannelGroupEffect2DSequenceItem.Size");
            PropertyPan = new AnglePropertyDescriptor("Torverex.ChannelGroupEffect3DSequenceItem.Pan", ContentObjectPropertyAccess.FullAccess, 0, "Pan");
            PropertyTilt = new AnglePropertyDescriptor("Torverex.ChannelGroupEffect3DSequenceItem.Tilt", ContentObjectPropertyAccess.FullAccess, 0, "Tilt");
            PropertyRoll = new AnglePropertyDescriptor("Torverex.ChannelGroupEffect3DSequenceItem.Roll", ContentObjectPropertyAccess.FullAccess, 0, "Roll");

            // In every built class, these properties follow the target and effect properties in
            // the order listed here.
            AdditionalProperties = new ContentObjectPropertyDescriptor[]
            {
                PropertyPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertySize.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyPan.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyTilt.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                PropertyRoll.AddAttributes(new ContentObjectPropertyInspectableAttribute())
            };
        }

        /// <summary>
        /// Same contract as the 2D CreateClass. effectPropertyType selects the accepted effects;
        /// for example, IntensityEffect3DSequenceItem passes
        /// IntensityEffectPropertyTypes.TransformEffect3D.
        /// </summary>
        public static ContentClass CreateClass(String name, String identifier, String description, ObjectRefPropertyType effectPropertyType)
        {
            return ChannelGroupEffectSequenceItem.CreateClass(name, identifier, description, Class, effectPropertyType, AdditionalProperties);
        }
    }
}
