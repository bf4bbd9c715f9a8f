/*
 * Exposes one static DeviceFunctionClass built from the identifier string "daliStdInput".
 */
using Torverex.Devices.Configuration;

namespace Torverex.Devices.Interfaces.Dali.Faders
{
    public class DaliStdInputFuncSpec
    {
        public static readonly DeviceFunctionClass Class = new DeviceFunctionClass("daliStdInput");
    }
}
