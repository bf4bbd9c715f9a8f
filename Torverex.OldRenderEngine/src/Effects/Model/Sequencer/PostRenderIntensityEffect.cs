using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Sequencer.ContentModel;
using Torverex.OldRenderEngine.Sequencer.ContentModel.SpecialPropertyTypes;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="PostRenderIntensityEffect"/>.</summary>
    public static class PostRenderIntensityEffect
    {
        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type;

        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "PostRenderIntensityEffect", "Effects.Model.Sequencer.PostRenderIntensityEffect",
            MetaInfo.Torverex.Post + " " + MetaInfo.Torverex.Rendering + " " + MetaInfo.Torverex.WordIntensity + " " +
                MetaInfo.Torverex.WordEffect, 
            SequenceItem.Class, null, null);


        /// <summary>Initializes the <see cref="Class"/> and the <see cref="Type"/>.</summary>
        static PostRenderIntensityEffect()
        {
            // Type is assigned after the field initializers, so Class is already built when the
            // type is bound to it.
            Type = new ContentObjectType(
                "PostRenderIntensityEffect", "Effects.Model.Sequencer.PostRenderIntensityEffect", 
                Class);
        }
    }
}
