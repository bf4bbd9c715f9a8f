using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model.Scenes
{
    /// <summary>
    /// Collection property types of the values that a content scene holds, one per value kind.
    /// </summary>
    internal static class ContentScenePropertyType
    {
        public static readonly CollectionPropertyType<ProPhotoColor> ColorScene = ProPhotoColorCollectionProperty.Type;

        public static readonly CollectionPropertyType<HdrIntensity> IntensityScene = HdrIntensityCollectionProperty.Type;

        public static readonly CollectionPropertyType<RgbwColor> RgbwScene = RgbwColorCollectionProperty.Type;
    }
}
