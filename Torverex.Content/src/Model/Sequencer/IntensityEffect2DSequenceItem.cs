/*
 * Registers the 2D intensity sequence item. Its class comes from the 2D channel group builder with
 * an Effect slot typed for 2D intensity transform effects, and a plain ContentObjectType wraps
 * that class under the same name and identifier.
 */
using Torverex.Content.Model.IntensityEffects;

using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class IntensityEffect2DSequenceItem
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        static IntensityEffect2DSequenceItem()
        {
            Class = ChannelGroupEffect2DSequenceItem.CreateClass("Intensity Effect 2D Sequence Item", "Torverex.IntensityEffect2DSequenceItem", "IntensityEffect2DSequenceItem.Class", IntensityEffectPropertyTypes.TransformEffect2D);
            Type = new ContentObjectType("Intensity Effect 2D Sequence Item", "Torverex.IntensityEffect2DSequenceItem", Class);
        }
    }
}
