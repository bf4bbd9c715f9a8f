

/*
 * Describes scene objects of exactly this type as a fixed prefix followed by the short text of
 * their display-name property; other objects get the base description.
 */
namespace Torverex.Content.Model.Scenes
{
    public sealed class ContentSceneType : ContentObjectType
    {
        public ContentSceneType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            if (spec.Type == this)
            {
                return "red," + DescribeSlotShort(spec.GetProperty(BaseContentClass.PropertyDisplayName));
            }
            return base.DescribeShort(spec);
        }
    }
}
