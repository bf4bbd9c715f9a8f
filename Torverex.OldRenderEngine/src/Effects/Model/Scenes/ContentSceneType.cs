/*
 * Gives scene objects a short description made from their display name alone.
 */
namespace Torverex.OldRenderEngine.Effects.Model.Scenes
{
    using System;

    using Torverex.Content.Model;

    public sealed class ContentSceneType : ContentObjectType
    {
        public ContentSceneType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        /// <summary>
        /// Reference equality limits this to specs whose type is this exact instance. Any other
        /// spec gets the base description.
        /// </summary>
        public override string DescribeShort(DesignTimeContentObject spec) => ReferenceEquals(spec.Type, this) ? $"{DescribeSlotShort(spec.GetProperty(BaseContentClass.PropertyDisplayName))}" : base.DescribeShort(spec);
    }
}
