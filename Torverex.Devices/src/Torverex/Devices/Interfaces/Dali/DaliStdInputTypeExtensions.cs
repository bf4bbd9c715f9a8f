using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
    /// <summary>
    /// Shared setup applied to every DALI standard-input device type after construction.
    /// </summary>
    internal static class DaliStdInputTypeExtensions
    {
        #region Type Definitions

        public static void CreateDaliLineInputFunction(this ISystemDeviceType deviceType, DeviceFunctionType functionType, DeviceFunctionChannelDescriptor channelDescriptor)
        {
            // One bus interface carrying a single function of the given class, named "Line" as the
            // ballast's (DaliSystemDeviceTypeConfigurator): a show stores and finds the interface by
            // its name. The device address comes from DaliLineInputBusInterface.
            deviceType.CreateBusInterface(DaliLineInputBusInterface.Type, "Line", new IDeviceFunctionClass[] { functionType.FunctionClass }, new DaliDeviceAddressAttributeDescriptor[] { DaliLineInputBusInterface.AttributeDeviceAddress },
                                                                        "Dali Line Input")
                      .CreateFunction(ConfigurationIdentifiers.DaliLineInputChannel, functionType, new DaliAddressDescriptor(), null, channelDescriptor, new DeviceFunction2DMapping(0, 0, 250, 250, 0, 0));

            // Matches the manufacturer string in either the manufacturer or the name. Both must be
            // non-null, since Contains on null throws.
            var isHighCoTec = deviceType.Manufacturer.Contains("HighCoTec GmbH") || deviceType.Name.Contains("HighCoTec GmbH");

            // The 250 x 250 size matches the 2D mapping of the function created above. Keep the
            // two in step.
            deviceType.LayoutDescriptor = new LayoutDescriptor(1, 1, 1, 250, 250, 100, 250, 250, 100, isHighCoTec, false);
        }

        #endregion Type Definitions
    }
}
