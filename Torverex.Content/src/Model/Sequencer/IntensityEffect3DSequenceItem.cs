/*
 * Registers the 3D intensity sequence item. Its class comes from the 3D channel group builder with
 * an Effect slot typed for 3D intensity transform effects, and a plain ContentObjectType wraps
 * that class under the same name and identifier.
 */
using Torverex.Content.Model.IntensityEffects;

using System;


namespace Torverex.Content.Model.Sequencer
{
    public static class IntensityEffect3DSequenceItem
    {
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        static IntensityEffect3DSequenceItem()
        {
            Class = ChannelGroupEffect3DSequenceItem.CreateClass("Intensity Effect 3D Sequence Item", "Torverex.IntensityEffect3DSequenceItem", "IntensityEffect3DSequenceItem.Class", IntensityEffectPropertyTypes.TransformEffect3D);
            Type = new ContentObjectType("Intensity Effect 3D Sequence Item", "Torverex.IntensityEffect3DSequenceItem", Class);
        }
    }
}
