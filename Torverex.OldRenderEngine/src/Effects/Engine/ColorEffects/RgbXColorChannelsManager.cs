/*
 * Describes one output channel as a channel type plus red, green and blue part factors, and
 * supplies ready-made definitions for plain RGB. The struct compares by value over all four
 * fields, and its hash code combines the same four fields, so equal definitions always hash alike.
 * The defaults class builds pure red, green and blue channels, each with factor 1 on its own
 * component and 0 on the others, and bundles them into an RGB color definition.
 */
using System;
using Torverex.Content.Model.ColorEffects;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects
{
  /// <summary>
  /// Kanaldefinition eines RGB-X-Farbkanales.
  /// </summary>
  public struct RgbXColorChannelDefinition : IEquatable<RgbXColorChannelDefinition>
  {
    public readonly float BluePartFactor;

    public readonly Devices.Contracts.Internal.Rendering.ChannelType ChannelType;

    public readonly float GreenPartFactor;

    public readonly float RedPartFactor;

    /// <summary>
    /// Creates a new RgbXColorChannelDefinition object.
    /// </summary>
    public RgbXColorChannelDefinition(Devices.Contracts.Internal.Rendering.ChannelType channelType, float r, float g,
      float b)
    {
      // Rejecting null here means every definition built through this constructor carries a
      // channel type.
      if (channelType == null)
        throw new ArgumentNullException("channelType");

      ChannelType = channelType;
      RedPartFactor = r;
      GreenPartFactor = g;
      BluePartFactor = b;
    }

    #region IEquatable<RgbXColorChannelDefinition> members

    public override bool Equals(object obj)
    {
      // A boxed definition is unboxed and compared field by field; an object of any other type
      // yields false.
      return obj != null && obj is RgbXColorChannelDefinition
             && Equals((RgbXColorChannelDefinition) obj);
    }

    public bool Equals(RgbXColorChannelDefinition other)
    {
      // float.Equals treats two NaN factors as equal, unlike the == operator, which keeps Equals
      // consistent with GetHashCode.
      return BluePartFactor.Equals(other.BluePartFactor) && ChannelType == other.ChannelType
             && GreenPartFactor.Equals(other.GreenPartFactor) && RedPartFactor.Equals(other.RedPartFactor);
    }

    #endregion

    #region object members

    public override int GetHashCode()
    {
      // The fields are folded in the order blue, channel type, green, red, with each step
      // multiplying the running value by 397 before XOR-ing in the next hash.
      return (((BluePartFactor.GetHashCode()*397) ^ ChannelType.GetHashCode())*397 ^ GreenPartFactor.GetHashCode())*397
             ^ RedPartFactor.GetHashCode();
    }

    public static bool operator ==(RgbXColorChannelDefinition left, RgbXColorChannelDefinition right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(RgbXColorChannelDefinition left, RgbXColorChannelDefinition right)
    {
      return !left.Equals(right);
    }

    #endregion
  }

  public static class RgbXColorChannelDefinitionDefaults
  {
    public static readonly RgbXColorChannelDefinition Red =
      new RgbXColorChannelDefinition(ProPhotoColorProfile.ChannelRed, 1.0f, 0.0f, 0.0f);

    public static readonly RgbXColorChannelDefinition Green =
      new RgbXColorChannelDefinition(ProPhotoColorProfile.ChannelGreen, 0.0f, 1.0f, 0.0f);

    public static readonly RgbXColorChannelDefinition Blue =
      new RgbXColorChannelDefinition(ProPhotoColorProfile.ChannelBlue, 0.0f, 0.0f, 1.0f);

    /// <summary>
    /// Static fields initialize in textual order, so Red, Green and Blue are already set when this
    /// array is built.
    /// </summary>
    public static readonly RgbXColorDefinition Rgb =
      new RgbXColorDefinition(ProPhotoColorProfile.Profile.Name, new RgbXColorChannelDefinition[] {Red, Green, Blue});
  }
}
