using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model
{
    /// <summary>Contains definition data for the content class <see cref="IEffect"/>.</summary>
    public static class TransformEffect
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "TransformEffect", "Effects.Model.TransformEffect",
            MetaInfo.Torverex.Transform + " " + MetaInfo.Torverex.WordEffect, Effect.Class, null, null);
    }
}
