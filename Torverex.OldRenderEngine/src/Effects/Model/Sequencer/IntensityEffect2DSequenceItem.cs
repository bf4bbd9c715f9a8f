using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;

namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="IntensityEffect2DSequenceItem"/>.</summary>
    public static class IntensityEffect2DSequenceItem
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = ChannelGroupEffect2DSequenceItem.CreateClass(
            "Intensity2DSequenceItem", "Effects.Model.Sequencer.Intensity2DSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group +
                " " + MetaInfo.Torverex.Intensity + " " + MetaInfo.Torverex.WordContent + " " + "2D",
            IntensityEffectPropertyTypes.TransformEffect2D);


        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type = new ContentObjectType(
            "Intensity2DSequenceItem", "Effects.Model.Sequencer.Intensity2DSequenceItem", Class);
    }
}
