using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Sequencer.ContentModel;
using Torverex.OldRenderEngine.Sequencer.ContentModel.SpecialPropertyTypes;


namespace Torverex.OldRenderEngine.Effects.Model.Sequencer
{
    /// <summary>Contains definition data for the content type <see cref="PostRenderRgbwEffect"/>.</summary>
    public static class PostRenderRgbwEffect
    {
        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType Type;

        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "PostRenderRgbwEffect", "Effects.Model.Sequencer.PostRenderRgbwEffect",
            MetaInfo.Torverex.Post + " " + MetaInfo.Torverex.Rendering + " " + MetaInfo.Torverex.WordVolume + " " +
                MetaInfo.Torverex.WordEffect, 
            SequenceItem.Class, null, null);


        /// <summary>Initializes the <see cref="Class"/> and the <see cref="Type"/>.</summary>
        static PostRenderRgbwEffect()
        {
            // Class is initialized by its field initializer before this body runs, so the type
            // never sees a null class.
            Type = new ContentObjectType(
                "PostRenderRgbwEffect", "Effects.Model.Sequencer.PostRenderRgbwEffect", 
                Class);
        }
    }
}
