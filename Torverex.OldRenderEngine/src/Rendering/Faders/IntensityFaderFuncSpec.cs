/*
 * Defines the device function class tagged "INTENSITY" for use by intensity faders.
 */
using Torverex.Devices.Configuration;

namespace Torverex.OldRenderEngine.Rendering.Faders
{
    public static class IntensityFaderFuncSpec
    {
        public static readonly DeviceFunctionClass Class = new DeviceFunctionClass("INTENSITY");
    }
}
