using System;
using System.Linq;
using Torverex.Base.Data.Arrangement;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content class <see cref="ChannelGroupEffect2DSequenceItem"/>.</summary>
    public static class ChannelGroupEffect2DSequenceItem
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "ChannelGroupEffect2DSequenceItem", "Effects.Model.Sequencer.ChannelGroupEffect2DSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group + " " + 
                MetaInfo.Torverex.WordEffect + " " + MetaInfo.Torverex.WordContent + " " + "2D",
            ChannelGroupEffectSequenceItem.Class, null, null);


        /// <summary>The position property of the <see cref="Class"/>.</summary>
        public static readonly Vector2DPropertyDescriptor PropertyPosition =
            new Vector2DPropertyDescriptor(
                "Position", ContentObjectPropertyAccess.All, new Vector2D(0.0, 0.0), MetaInfo.Torverex.WordPosition, null);

        /// <summary>The size property of the <see cref="Class"/>.</summary>
        public static readonly Vector2DPropertyDescriptor PropertySize =
            new Vector2DPropertyDescriptor(
                "Size", ContentObjectPropertyAccess.All, new Vector2D(1.0, 1.0), MetaInfo.Torverex.WordSize, null);

        /// <summary>The angle property of the <see cref="Class"/>.</summary>
        public static readonly AnglePropertyDescriptor PropertyAngle =
            new AnglePropertyDescriptor(
                "Angle", ContentObjectPropertyAccess.All, 0.0, MetaInfo.Torverex.WordAngle, null);


        /// <summary>The descriptors of all properties of this class.</summary>
        private static readonly ContentObjectPropertyDescriptor[] ChannelGroupEffect2DProperties = 
        {
            PropertyPosition.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
            PropertySize.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
            PropertyAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute())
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
            // The 2D position, size and angle descriptors are appended after Target and Effect, so
            // every 2D item class lists them in that order.
            return ChannelGroupEffectSequenceItem.CreateClass(
                name, identifier, description, Class, effectPropertyType, ChannelGroupEffect2DProperties);
        }
    }
}
