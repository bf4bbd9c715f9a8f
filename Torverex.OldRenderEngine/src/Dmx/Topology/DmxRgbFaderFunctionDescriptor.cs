/*
 * Declares the shared function type for DMX RGB faders on the DMX slave bus. Its single attribute
 * is a color profile descriptor of its own, a different instance from the one in the RGBW type
 * even though both carry the same label.
 */
using System;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Dmx.Topology;

namespace Torverex.OldRenderEngine.Dmx.Topology
{
	public static class DmxRgbFaderFunctionDescriptor
	{
		public static readonly ColorProfileAttributeDescriptor AttributeColorProfile = new ColorProfileAttributeDescriptor ("Color Profile", AttributeDescriptions.Empty, null);
		public static readonly DeviceFunctionType Type = new DeviceFunctionType ("DMX Rgb", RgbFaderFuncSpec.Class, DmxSlaveBusInterface.Type, null, new AttributeDescriptorBase[] { AttributeColorProfile });
	}
}
