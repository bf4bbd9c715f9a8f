/*
 * Declares the shared function type for DMX intensity faders, tying the intensity fader class to
 * the DMX slave bus interface with no attribute descriptor array.
 */
using System;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Interfaces.Dmx.Topology;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
	public static class DmxIntensityFaderFunctionDescriptor
	{
		public static readonly DeviceFunctionType Type = new DeviceFunctionType ("DMX Intensity", IntensityFaderFuncSpec.Class, DmxSlaveBusInterface.Type, null, null);
	}
}
