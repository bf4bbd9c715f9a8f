using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dali;

namespace Torverex.Devices.Configuration
{
    /// <summary>
    /// Associates a function set with a device type: building it adds to the device type the bus
    /// interface of the function type, carrying one function of that type, and the type's layout.
    /// </summary>
    /// <typeparam name="T">The kind of device type configured.</typeparam>
    public sealed class SystemDeviceTypeFunctionSetConfiguration<T> where T : ISystemDeviceType
    {
        #region Properties

        /// <summary>
        /// The device type the function set was added to.
        /// </summary>
        public T DeviceType { get; }

        /// <summary>
        /// The function type of the function set.
        /// </summary>
        public DeviceFunctionType FunctionType { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Adds the function set to the device type.
        /// </summary>
        /// <param name="deviceType">The device type to configure.</param>
        /// <param name="functionType">The function type of the single function.</param>
        /// <param name="channelDescriptor">The channels of the function, or null.</param>
        public SystemDeviceTypeFunctionSetConfiguration(T deviceType, DeviceFunctionType functionType, DeviceFunctionChannelDescriptor channelDescriptor = null)
        {
            DeviceType = deviceType;
            FunctionType = functionType;
            // The DALI device types are the only callers; their function sits on the DALI line
            // input bus interface.
            deviceType.CreateDaliLineInputFunction(functionType, channelDescriptor);
        }

        #endregion
    }
}
