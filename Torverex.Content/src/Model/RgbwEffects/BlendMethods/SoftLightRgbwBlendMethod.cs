/*
 * Registers the soft-light blend method as a content object type under the BlendMode class.
 * Nothing beyond identifier, title and class is declared.
 */
using static Torverex.Content.Model.ContentIdentifierPrefixes;
using Torverex.Content.Model.RgbwEffects.BlendMethods;

namespace Torverex.Content.Model.RgbwEffects.BlendMethods
{
  public static class SoftLightRgbwBlendMethod
  {
    public static readonly ContentObjectType Type = new ContentObjectType(
      BLOCKS_ContentObjectType_ThisAssembly + "SoftLightBlendMethod",
      Resources.Titles.T_ContentObjectTypeIdentifier_SoftLightBlendMethod,
      RgbwEffectContentClasses.BlendMode);
  }
}
