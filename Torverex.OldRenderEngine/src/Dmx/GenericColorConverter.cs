/*
 * Converts ProPhotoColor arrays into per-channel float output for a color profile. The constructor
 * builds an RGB-X channel definition from the profile's output channel types using ColorDefaults.
 * Every Convert call then goes through that one RgbXColorConversion.
 */
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Scripting.Compatibility;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.OldRenderEngine.Dmx
{
  public class GenericColorConverter : IConverter<ProPhotoColor>
  {
    private readonly RgbXColorConversion _conversion;
    private readonly ColorProfile _profile;

    public GenericColorConverter(ColorProfile profile)
    {
      _profile = profile;
      var colorDefinition = CreateDefinition(profile);
      _conversion = new RgbXColorConversion(colorDefinition.Colors, z => z);
    }

    public ColorProfile Profile
    {
      get { return _profile; }
    }

    public float[] Convert(ProPhotoColor[] colors)
    {
      // Sized at one float per profile channel per color, for example 10 colors with a 4-channel
      // profile give 40 floats.
      var result = new float[colors.Length*Profile.NumChannels];
      _conversion.ConvertProPhotoToExtended(colors, 0, result, 0, colors.Length);
      return result;
    }

    /// <summary>
    /// Writes into an array supplied by the caller, starting at targetIndex, so the caller is
    /// responsible for sizing it for length colors.
    /// </summary>
    public void Convert(ProPhotoColor[] colors, int start, float[] result, int targetIndex, int length)
    {
      _conversion.ConvertProPhotoToExtended(colors, start, result, targetIndex, length);
    }

    private static RgbXColorDefinition CreateDefinition(ColorProfile profile)
    {
      var z = new List<RgbXColorChannelDefinition>();
      for (int i = 0; i < profile.OutputChannels.Count; ++i)
      {
        var ctype = profile.OutputChannels[i];
        RgbXColorChannelDefinition conv;
        // The first channel type without a default definition makes the method return null, so no
        // partial definition is ever built.
        if (ColorDefaults.ColorChannelDictionary.TryGetValue(ctype,out conv))
        {
          z.Add(conv);
        }
        else
        {
          return null;
        }
      }

      return new RgbXColorDefinition(z.ToArray());
    }
  }
}
