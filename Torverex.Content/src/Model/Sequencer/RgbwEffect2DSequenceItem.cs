/*
 * Registers the 2D RGBW sequence item. Its class comes from the 2D channel group builder with an
 * Effect slot typed for 2D RGBW transform effects, and a plain ContentObjectType wraps that class
 * under the same name and identifier.
 */
using Torverex.Content.Model.RgbwEffects;
using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class RgbwEffect2DSequenceItem
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        static RgbwEffect2DSequenceItem()
        {
            Class = ChannelGroupEffect2DSequenceItem.CreateClass("RGBW Effect 2D Sequence Item", "Torverex.RgbwEffect2DSequenceItem", "RgbwEffect2DSequenceItem.Class", RgbwEffectPropertyTypes.TransformEffect2D);
            Type = new ContentObjectType("RGBW Effect 2D Sequence Item", "Torverex.RgbwEffect2DSequenceItem", Class);
        }
    }
}
