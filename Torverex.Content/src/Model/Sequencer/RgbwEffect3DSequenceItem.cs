/*
 * Registers the 3D RGBW sequence item. Its class comes from the 3D channel group builder with an
 * Effect slot typed for 3D RGBW transform effects, and a plain ContentObjectType wraps that class
 * under the same name and identifier.
 */
using Torverex.Content.Model.RgbwEffects;

using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class RgbwEffect3DSequenceItem
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        static RgbwEffect3DSequenceItem()
        {
            Class = ChannelGroupEffect3DSequenceItem.CreateClass("RGBW Effect 3D Sequence Item", "Torverex.RgbwEffect3DSequenceItem", "RgbwEffect3DSequenceItem.Class", RgbwEffectPropertyTypes.TransformEffect3D);
            Type = new ContentObjectType("RGBW Effect 3D Sequence Item", "Torverex.RgbwEffect3DSequenceItem", Class);
        }
    }
}
