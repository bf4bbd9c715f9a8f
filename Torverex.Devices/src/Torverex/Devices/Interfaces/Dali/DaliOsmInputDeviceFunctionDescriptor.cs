/*
 * Registers the "DALI Input" function type once, in the static constructor, and binds the OSM
 * input function class to the DALI line input bus interface. Configurators can then reuse the
 * shared Type field.
 */
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
    internal sealed class DaliOsmInputDeviceFunctionDescriptor : DeviceFunctionChannelDescriptor
    {
        public static readonly DeviceFunctionType Type;

        static DaliOsmInputDeviceFunctionDescriptor()
        {
            Type = new DeviceFunctionType(
                "DALI Input",
                DaliOsmInputFuncSpec.Class,
                DaliLineInputBusInterface.Type,
                null,
                null
            );
            
        }
    }
}
