/*
 * Base for channel descriptors of device functions that carry a color profile, with a sealed
 * variant for color functions that adds nothing beyond the profile.
 */
using Torverex.Devices.Contracts.Internal.Rendering;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
  public abstract class ProfiledDeviceFunctionDescriptor : Devices.Configuration.Descriptors.DeviceFunctionChannelDescriptor
  {
    private readonly Rendering.Data.ColorProfile _profile;

    protected ProfiledDeviceFunctionDescriptor(Rendering.Data.ColorProfile profile)
    {
      _profile = profile;
    }

    public Rendering.Data.ColorProfile ColorProfile
    {
      get { return _profile; }
    }
  }

  public sealed class ColorDeviceFunctionDescriptor : ProfiledDeviceFunctionDescriptor
  {
    public ColorDeviceFunctionDescriptor(Rendering.Data.ColorProfile profile)
      : base(profile)
    {
    }
  }
}
