/*
 * Registers the exclusion blend method as a content object type of the BlendMode class, with
 * identifier, title and class only.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
namespace Torverex.Content.Model.RgbwEffects.BlendMethods
{
  public static class ExclusionRgbwBlendMethod
  {
    public static readonly ContentObjectType Type = new ContentObjectType(
      BLOCKS_ContentObjectType_ThisAssembly + "ExclusionBlendMethod",
      Resources.Titles.T_ContentObjectTypeIdentifier_ExclusionBlendMethod,
      RgbwEffectContentClasses.BlendMode);
  }
}
