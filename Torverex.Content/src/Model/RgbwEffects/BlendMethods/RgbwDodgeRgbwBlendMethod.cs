/*
 * Registers the dodge blend method as a content object type under the BlendMode class. The
 * identifier suffix is DodgeBlendMethod, without the Rgbw part.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using Torverex.Content.Model.RgbwEffects.BlendMethods;

namespace Torverex.Content.Model.RgbwEffects.BlendMethods
{
  public static class RgbwDodgeRgbwBlendMethod
  {
    public static readonly ContentObjectType Type = new ContentObjectType(
      BLOCKS_ContentObjectType_ThisAssembly + "DodgeBlendMethod",
      Resources.Titles.T_ContentObjectTypeIdentifier_DodgeBlendMethod,
      RgbwEffectContentClasses.BlendMode);
  }
}
