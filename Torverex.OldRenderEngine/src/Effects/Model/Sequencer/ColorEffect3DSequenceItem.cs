using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="ColorEffect3DSequenceItem"/>.</summary>
    public static class ColorEffect3DSequenceItem
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = ChannelGroupEffect3DSequenceItem.CreateClass(
            "ColorEffect3DSequenceItem", "Effects.Model.Sequencer.ColorEffect3DSequenceItem",
            MetaInfo.Torverex.Effect + " " + MetaInfo.Torverex.Channel + " " + MetaInfo.Torverex.Group +
                " " + MetaInfo.Torverex.Color + " " + MetaInfo.Torverex.WordContent + " " + "3D",
            ColorEffectPropertyTypes.TransformEffect3D);


        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type = new ContentObjectType(
            "ColorEffect3DSequenceItem", "Effects.Model.Sequencer.ColorEffect3DSequenceItem", Class);
    }
}
