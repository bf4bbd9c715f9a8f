/*
 * Registers the burn blend method as a content object type under the BlendMode class. The
 * identifier suffix is BurnBlendMethod, without the Rgbw prefix.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using Torverex.Content.Model.RgbwEffects.BlendMethods;

namespace Torverex.Content.Model.RgbwEffects.BlendMethods
{
  public static class RgbwBurnBlendMethod
  {
    public static readonly ContentObjectType Type = new ContentObjectType(
      BLOCKS_ContentObjectType_ThisAssembly + "BurnBlendMethod",
      Resources.Titles.T_ContentObjectTypeIdentifier_BurnBlendMethod,
      RgbwEffectContentClasses.BlendMode);
  }
}
