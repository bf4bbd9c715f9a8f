/*
 * Defines the device function class tagged "ERGB" for use by RGB faders.
 */
using Torverex.Devices.Configuration;

namespace Torverex.OldRenderEngine.Rendering.Faders
{
    public static class RgbFaderFuncSpec
    {
        public static readonly DeviceFunctionClass Class = new DeviceFunctionClass("ERGB");
    }
}
