using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Sequencer.ContentModel;
using Torverex.OldRenderEngine.Sequencer.ContentModel.SpecialPropertyTypes;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="PostRenderColorEffect"/>.</summary>
    public static class PostRenderColorEffect
    {
        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type;

        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "PostRenderColorEffect", "Effects.Model.Sequencer.PostRenderColorEffect",
            MetaInfo.Torverex.Post + " " + MetaInfo.Torverex.Rendering + " " + MetaInfo.Torverex.WordVolume + " " + 
                MetaInfo.Torverex.WordEffect, 
            SequenceItem.Class, null, null);


        /// <summary>Initializes the <see cref="Class"/> and the <see cref="Type"/>.</summary>
        static PostRenderColorEffect()
        {
            // Type is set in the static constructor after the field initializer for Class has run,
            // so Class is never null here.
            Type = new ContentObjectType(
                "PostRenderColorEffect", "Effects.Model.Sequencer.PostRenderColorEffect", 
                Class);
        }
    }
}
