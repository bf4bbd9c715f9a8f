/*
 * Sets up a DALI system device type. It creates a "Line" bus interface and a single "DaliFunction"
 * on it, then assigns a fixed layout.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Configuration.Descriptors;

namespace Torverex.Devices.Interfaces.Dali
{
    internal static class DaliSystemDeviceTypeConfigurator
    {
        public static void Configure(ISystemDeviceType target, DeviceFunctionType functionType,
            DeviceFunctionChannelDescriptor channelDescriptor)
        {
            // The bus interface accepts only the given function's class. Because the function is
            // created on that same interface, it is addressed through DaliAddressDescriptor on the
            // DALI line.
            target.CreateBusInterface(
                type: DaliLineInputBusInterface.Type,
                name: "Line",
                connectedFunctionClasses: new[] {functionType.FunctionClass},
                attributes: new[] {DaliLineInputBusInterface.AttributeDeviceAddress},
                description: "The DALI line the DALI device is connected to."
            ).CreateFunction(
                name: "DaliFunction",
                type: functionType,
                addressDescriptor: new DaliAddressDescriptor(),
                addressMapping: null,
                channelDescriptor: channelDescriptor,
                mapping2D: new DeviceFunction2DMapping(0, 0, 250, 250, 0, 0)
            );
            
            // string.Contains is an ordinal, case-sensitive match, so "generic" in lower case
            // would not set the HD icon flag.
            var isHdIcon = target.Manufacturer.Contains("Generic") || target.Name.Contains("Generic");
            target.LayoutDescriptor = new LayoutDescriptor(1, 1, 1, 250, 250, 100, 250, 250, 100, isHdIcon, false);
        }
    }
}
