/*
 * Defines the device function class tagged "BYTE" for use by byte-valued faders.
 */
using Torverex.Devices.Configuration;

namespace Torverex.OldRenderEngine.Rendering.Faders
{
    public static class ByteFaderFuncSpec
    {
        public static readonly DeviceFunctionClass Class = new DeviceFunctionClass("BYTE");
    }
}
