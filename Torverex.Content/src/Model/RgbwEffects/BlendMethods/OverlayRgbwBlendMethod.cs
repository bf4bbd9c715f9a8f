/*
 * Registers the overlay blend method as a content object type of the BlendMode class, with
 * identifier, title and class only.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
namespace Torverex.Content.Model.RgbwEffects.BlendMethods
{
  public static class OverlayRgbwBlendMethod
  {
    public static readonly ContentObjectType Type = new ContentObjectType(
      BLOCKS_ContentObjectType_ThisAssembly + "OverlayBlendMethod",
      Resources.Titles.T_ContentObjectTypeIdentifier_OverlayBlendMethod,
      RgbwEffectContentClasses.BlendMode);
  }
}
