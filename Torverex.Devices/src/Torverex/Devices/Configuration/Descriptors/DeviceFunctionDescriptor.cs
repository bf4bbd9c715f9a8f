/*
 * Holds the fixed description of one device function: its name, function type, address descriptor,
 * owning bus interface, value-data address mapping, channel descriptor and 2D mapping. The
 * internal constructor sets every value once, so only code in this assembly can create instances.
 * Each property returns the stored reference without computing anything.
 */
using Autofac;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Configuration.Descriptors
{
    /// <summary>
    /// Descriptor for a function of a device.
    /// </summary>
    public sealed class DeviceFunctionDescriptor : IDeviceFunctionDescriptor
    {
        private readonly string name;
        private readonly IDeviceFunctionType type;
        private readonly IDeviceFunctionAddressDescriptor addressDescriptor;
        private readonly IBusInterfaceDescriptor busInterface;
        private readonly IValueDataAddressMapping valueDataAddressMapping;
        private readonly IDeviceFunctionChannelDescriptor functionChannelDescriptor;
        /// <summary>
        /// All fields are readonly, so an instance cannot change after construction, although the
        /// objects they refer to may.
        /// </summary>
        private readonly IDeviceFunction2DMapping mapping2D;

        /// <summary>
        /// No argument is checked, so a null passed here is stored and later returned by the
        /// matching property. Any of the descriptors or mappings can therefore reach readers as
        /// null if a caller supplies it that way.
        /// </summary>
        internal DeviceFunctionDescriptor(
            IBusInterfaceDescriptor busInterface,
            string name,
            IDeviceFunctionType type,
            IDeviceFunctionAddressDescriptor addressDescriptor,
            IValueDataAddressMapping valueDataAddressMapping,
            IDeviceFunctionChannelDescriptor functionChannelDescriptor,
            IDeviceFunction2DMapping mapping2D)
        {
            this.busInterface = busInterface;
            this.name = name;
            this.type = type;
            this.addressDescriptor = addressDescriptor;
            this.valueDataAddressMapping = valueDataAddressMapping;
            this.functionChannelDescriptor = functionChannelDescriptor;
            this.mapping2D = mapping2D;
        }

        #region IDeviceFunctionDesciptor Member

        public string Name
        {
            get { return this.name; }
        }

        public IDeviceFunctionType Type
        {
            get { return this.type; }
        }

        public IDeviceFunctionAddressDescriptor AddressDescriptor
        {
            get { return this.addressDescriptor; }
        }

        public IBusInterfaceDescriptor BusInterface
        {
            get { return this.busInterface; }
        }

        public IValueDataAddressMapping ValueDataAddressMapping
        {
            get { return this.valueDataAddressMapping; }
        }

        public IDeviceFunctionChannelDescriptor FunctionChannelDescriptor
        {
            get { return this.functionChannelDescriptor; }
        }

        public IDeviceFunction2DMapping Mapping2D
        {
            get { return this.mapping2D; }
        }

        #endregion
    }
}
