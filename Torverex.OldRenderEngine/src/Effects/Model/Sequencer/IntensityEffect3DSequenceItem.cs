using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="IntensityEffect3DSequenceItem"/>.</summary>
    public static class IntensityEffect3DSequenceItem
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = ChannelGroupEffect3DSequenceItem.CreateClass(
            "Intensity3DSequenceItem", "Effects.Model.Sequencer.Intensity3DSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group +
                " " + MetaInfo.Torverex.Intensity + " " + MetaInfo.Torverex.WordContent + " " + "3D",
            IntensityEffectPropertyTypes.TransformEffect3D);


        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type = new ContentObjectType(
            "Intensity3DSequenceItem", "Effects.Model.Sequencer.Intensity3DSequenceItem", Class);
    }
}
