/*
 * Holds one shared DeviceFunctionClass instance built from the identifier string "ballast".
 */
using Torverex.Devices.Configuration;

namespace Torverex.Devices.Interfaces.Dali.Faders
{
    public static class DaliBallastFuncSpec
    {
        public static readonly DeviceFunctionClass Class = new DeviceFunctionClass("ballast");
    }
}
