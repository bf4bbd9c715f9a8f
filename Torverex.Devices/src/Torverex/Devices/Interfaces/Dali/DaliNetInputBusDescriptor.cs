/*
 * The static constructor builds one shared DeviceFunctionType from a string key, the input spec
 * class and the line input bus interface type, passing null for the last two arguments.
 */
namespace Torverex.Devices.Interfaces.Dali
{
    using Torverex.Devices.Configuration.Descriptors;
    using Torverex.Devices.Configuration.Types;
    using Torverex.Devices.Interfaces.Dali.Faders;
    using Torverex.Devices.Interfaces.Dali.Topology;

    internal sealed class DaliNetInputBusDescriptor : DeviceFunctionChannelDescriptor
    {
        public static readonly DeviceFunctionType Type;

        static DaliNetInputBusDescriptor()
        {
            Type = new DeviceFunctionType("osmdaliinput", DaliOsmInputFuncSpec.Class, DaliLineInputBusInterface.Type, null, null);
        }
    }
}
