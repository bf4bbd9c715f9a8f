using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="ColorEffect2DSequenceItem"/>.</summary>
    public static class ColorEffect2DSequenceItem
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = ChannelGroupEffect2DSequenceItem.CreateClass(
            "ColorEffect2DSequenceItem", "Effects.Model.Sequencer.ColorEffect2DSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group +
                " " + MetaInfo.Torverex.Color + " " + MetaInfo.Torverex.WordContent + " " + "2D",
            ColorEffectPropertyTypes.TransformEffect2D);


        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type = new ContentObjectType(
            "ColorEffect2DSequenceItem", "Effects.Model.Sequencer.ColorEffect2DSequenceItem", Class);
    }
}
