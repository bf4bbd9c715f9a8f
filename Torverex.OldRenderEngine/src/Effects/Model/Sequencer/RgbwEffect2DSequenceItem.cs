using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.RgbwEffects;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="RgbwEffect2DSequenceItem"/>.</summary>
    public static class RgbwEffect2DSequenceItem
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = ChannelGroupEffect2DSequenceItem.CreateClass(
            "RgbwEffect2DSequenceItem", "Effects.Model.Sequencer.RgbwEffect2DSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group +
                " RGBW " + MetaInfo.Torverex.WordContent + " " + "2D",
            RgbwEffectPropertyTypes.TransformEffect2D);


        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type = new ContentObjectType(
            "RgbwEffect2DSequenceItem", "Effects.Model.Sequencer.RgbwEffect2DSequenceItem", Class);
    }
}
