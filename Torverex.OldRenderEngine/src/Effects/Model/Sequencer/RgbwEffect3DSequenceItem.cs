using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.RgbwEffects;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="RgbwEffect3DSequenceItem"/>.</summary>
    public static class RgbwEffect3DSequenceItem
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = ChannelGroupEffect3DSequenceItem.CreateClass(
            "RgbwEffect3DSequenceItem", "Effects.Model.Sequencer.RgbwEffect3DSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group +
                " RGBW " + MetaInfo.Torverex.WordContent + " " + "3D",
            RgbwEffectPropertyTypes.TransformEffect3D);


        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type = new ContentObjectType(
            "RgbwEffect3DSequenceItem", "Effects.Model.Sequencer.RgbwEffect3DSequenceItem", Class);
    }
}
