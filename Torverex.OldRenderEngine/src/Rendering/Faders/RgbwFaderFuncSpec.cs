/*
 * Defines the device function class tagged "ERGBW" for use by RGBW faders.
 */
using Torverex.Devices.Configuration;

namespace Torverex.OldRenderEngine.Rendering.Faders
{
    public static class RgbwFaderFuncSpec
    {
        public static readonly DeviceFunctionClass Class = new DeviceFunctionClass("ERGBW");
    }
}
