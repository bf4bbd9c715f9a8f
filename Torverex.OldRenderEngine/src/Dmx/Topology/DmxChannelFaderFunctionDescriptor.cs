/*
 * Holds one static device function type for DMX value channels. It is built once from the byte
 * fader spec and the DMX slave bus interface type, and its two trailing arguments are passed as
 * null.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
  internal static class DmxChannelFaderFunctionDescriptor
  {
    public static readonly DeviceFunctionType Type = new
        DeviceFunctionType(
          "DMX Value Channel",
          ByteFaderFuncSpec.Class,
          DmxSlaveBusInterface.Type,
          null,
          null);
  }
}
