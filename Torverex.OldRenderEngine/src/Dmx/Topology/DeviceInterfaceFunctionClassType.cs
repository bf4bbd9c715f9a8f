/*
 * Holds one static device function type that pairs the byte fader function class with the DMX
 * slave bus interface type and passes null for the last two arguments.
 */
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
  internal static class DeviceInterfaceFunctionClassType
  {
    public static readonly DeviceFunctionType ByteFunctionType = new DeviceFunctionType(
      EngineStrings.Get(10041),
      ByteFaderFuncSpec.Class,
      DmxSlaveBusInterface.Type,
      null, null);
  }
}
