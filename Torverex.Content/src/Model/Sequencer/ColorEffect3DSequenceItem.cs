/*
 * Registers the 3D color sequence item. Its class comes from the 3D channel group builder with an
 * Effect slot typed for 3D color transform effects, and a plain ContentObjectType wraps that class
 * under the same name and identifier.
 */
using Torverex.Content.Model.ColorEffects;

using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class ColorEffect3DSequenceItem
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        static ColorEffect3DSequenceItem()
        {
            Class = ChannelGroupEffect3DSequenceItem.CreateClass("Color Effect 3D Sequence Item", "Torverex.ColorEffect3DSequenceItem", "ColorEffect3DSequenceItem.Class", ColorEffectPropertyTypes.TransformEffect3D);
            Type = new ContentObjectType("Color Effect 3D Sequence Item", "Torverex.ColorEffect3DSequenceItem", Class);
        }
    }
}
