using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>DaliStdInput device function descriptor.</para>
  /// </devdoc>
  public class DaliStdInputDeviceFunctionDescriptor :
      Configuration.Descriptors.DeviceFunctionChannelDescriptor
  {
    /// <devdoc>
    /// <para>Descriptor of the device function.</para>
    /// </devdoc>
    public static readonly Configuration.Types.DeviceFunctionType Type =
      new Configuration.Types.DeviceFunctionType("5E366813-9C53-41F8-8D14-A57CE7A8B1F1",
                                   DaliOsmInputFuncSpec.Class,
                                   DaliLineInputBusInterface.Type,
                                   null,
                                   null);

  }
}
