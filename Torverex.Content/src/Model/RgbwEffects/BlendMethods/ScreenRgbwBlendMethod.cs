/*
 * Registers the screen blend method as a content object type of the BlendMode class, with
 * identifier, title and class only.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
namespace Torverex.Content.Model.RgbwEffects.BlendMethods
{
  public static class ScreenRgbwBlendMethod
  {
    public static readonly ContentObjectType Type = new ContentObjectType(
      BLOCKS_ContentObjectType_ThisAssembly + "ScreenBlendMethod",
      Resources.Titles.T_ContentObjectTypeIdentifier_ScreenBlendMethod,
      RgbwEffectContentClasses.BlendMode);
  }
}
