/*
 * Registers the 2D color sequence item. Its class comes from the 2D channel group builder with an
 * Effect slot typed for 2D color transform effects, and a plain ContentObjectType wraps that class
 * under the same name and identifier.
 */
using Torverex.Content.Model.ColorEffects;

using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class ColorEffect2DSequenceItem
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        static ColorEffect2DSequenceItem()
        {
            Class = ChannelGroupEffect2DSequenceItem.CreateClass("Color Effect 2D Sequence Item", "Torverex.ColorEffect2DSequenceItem", "ColorEffect2DSequenceItem.Class", ColorEffectPropertyTypes.TransformEffect2D);
            Type = new ContentObjectType("Color Effect 2D Sequence Item", "Torverex.ColorEffect2DSequenceItem", Class);
        }
    }
}
