using System;
using System.Linq;
using Torverex.Base.Data.Arrangement;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content class <see cref="ChannelGroupEffect3DSequenceItem"/>.</summary>
    public static class ChannelGroupEffect3DSequenceItem
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "ChannelGroupEffect3DSequenceItem", "Effects.Model.Sequencer.ChannelGroupEffect3DSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group + " " +
                MetaInfo.Torverex.WordEffect + " " + MetaInfo.Torverex.WordContent + " " + "3D",
            ChannelGroupEffectSequenceItem.Class, null, null);


        /// <summary>The position property of the <see cref="Class"/>.</summary>
        public static readonly Vector3DPropertyDescriptor PropertyPosition =
            new Vector3DPropertyDescriptor(
                "Position", ContentObjectPropertyAccess.All, new Vector3D(0.0, 0.0, 0.0), MetaInfo.Torverex.WordPosition, null);

        /// <summary>The size property of the <see cref="Class"/>.</summary>
        public static readonly Vector3DPropertyDescriptor PropertySize =
            new Vector3DPropertyDescriptor(
                "Size", ContentObjectPropertyAccess.All, new Vector3D(1.0, 1.0, 1.0), MetaInfo.Torverex.WordSize, null);

        /// <summary>The pan-angle property of the <see cref="Class"/>.</summary>
        public static readonly AnglePropertyDescriptor PropertyPan =
            new AnglePropertyDescriptor(
                "Pan", ContentObjectPropertyAccess.All, 0.0, MetaInfo.Torverex.WordPan + " " + MetaInfo.Torverex.WordAngle,
                null);

        /// <summary>The tilt-angle property of the <see cref="Class"/>.</summary>
        public static readonly AnglePropertyDescriptor PropertyTilt =
            new AnglePropertyDescriptor(
                "Tilt", ContentObjectPropertyAccess.All, 0.0, MetaInfo.Torverex.WordTilt + " " + MetaInfo.Torverex.WordAngle,
                null);

        /// <summary>The roll-angle property of the <see cref="Class"/>.</summary>
        public static readonly AnglePropertyDescriptor PropertyRoll =
            new AnglePropertyDescriptor(
                "Roll", ContentObjectPropertyAccess.All, 0.0, MetaInfo.Torverex.WordRoll + " " + MetaInfo.Torverex.WordAngle,
                null);


        /// <summary>The descriptors of all properties of this class.</summary>
        private static readonly ContentObjectPropertyDescriptor[] ChannelGroupEffect2DProperties = 
        {
            PropertyPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
            PropertySize.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
            PropertyPan.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
            PropertyTilt.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
            PropertyRoll.AddAttributes(new ContentObjectPropertyInspectableAttribute())
        };


        /// <summary>Creates a class.</summary>
        /// <param name="name">The name of the class.</param>
        /// <param name="identifier">The identifier of the class.</param>
        /// <param name="description">The description of the class.</param>
        /// <param name="effectPropertyType">The type of the properties <see cref="ChannelGroupEffectSequenceItem.PropertyEffect"/>.</param>
        /// <returns>Returns the created class.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="name"/>, <paramref name="identifier"/> or <paramref name="effectPropertyType"/> is <c>null</c>.</exception>
        public static ContentClass CreateClass(
            string name, 
            string identifier,
            string description,
            ObjectRefPropertyType effectPropertyType)
        {
            // Passes the array of position, size, pan, tilt and roll descriptors, so 3D item
            // classes get those five after Target and Effect; the field name says 2D but the
            // contents are 3D.
            return ChannelGroupEffectSequenceItem.CreateClass(
                name, identifier, description, Class, effectPropertyType, ChannelGroupEffect2DProperties);
        }
    }
}
