/*
 * Holds one shared DeviceFunctionClass instance built from the identifier string "daliInput".
 */
using Torverex.Devices.Configuration;

namespace Torverex.Devices.Interfaces.Dali.Faders
{
    public static class DaliOsmInputFuncSpec
    {
        public static readonly DeviceFunctionClass Class = new DeviceFunctionClass("daliInput");
    }
}
