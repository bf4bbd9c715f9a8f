/*
 * Describes one bus interface of a device. It holds its interface type, name, optional
 * description, a fixed attribute list and a growing list of device function descriptors. Functions
 * are added only through CreateFunction, which builds each one with this interface as its parent
 * and records it. The Elements and Attributes properties hand out read-only wrappers over the live
 * lists, so callers see later additions but cannot add or remove entries themselves.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class BusInterfaceDescriptor : IBusInterfaceDescriptor
    {
        private readonly string _name;
        private readonly Torverex.Devices.Contracts.Internal.Configuration.Types.IBusInterfaceType _type;
        /// <summary>
        /// Private backing list for Elements. Only CreateFunction appends to it, in call order.
        /// </summary>
        private readonly List<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IDeviceFunctionDescriptor> _elements = new List<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IDeviceFunctionDescriptor>();
        private readonly ReadOnlyCollection<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IDeviceFunctionDescriptor> _readOnlyElements;
        private readonly List<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IAttributeDescriptorBase> _attributes = new List<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IAttributeDescriptorBase>();
        private readonly ReadOnlyCollection<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IAttributeDescriptorBase> _readOnlyAttributes;
        private readonly string _description;

        /// <summary>
        /// A null attributes argument leaves the list empty; otherwise the sequence is enumerated
        /// once here and copied, so later changes to the caller's collection are not seen.
        /// </summary>
        public BusInterfaceDescriptor(Torverex.Devices.Contracts.Internal.Configuration.Types.IBusInterfaceType type, string name, IEnumerable<IAttributeDescriptorBase> attributes = null, string description = null)
        {
            _name = name;
            _description = description;
            _type = type;
            // The wrapper is created once and views the list, so functions added later by
            // CreateFunction appear in Elements without rebuilding it.
            _readOnlyElements = _elements.AsReadOnly();
            if (attributes != null)
            {
                _attributes.AddRange(attributes);
            }

            _readOnlyAttributes = _attributes.AsReadOnly();
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public Contracts.Internal.Configuration.Types.IBusInterfaceType Type
        {
            get
            {
                return _type;
            }
        }

        public ReadOnlyCollection<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IDeviceFunctionDescriptor> Elements
        {
            get
            {
                return _readOnlyElements;
            }
        }

        public ReadOnlyCollection<IAttributeDescriptorBase> Attributes
        {
            get
            {
                return _readOnlyAttributes;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// Each call creates and appends a new descriptor, even when the name repeats one already
        /// present, since no lookup is done. The new descriptor receives this interface as its
        /// parent, and the same instance that is stored is returned to the caller.
        /// </summary>
        public IDeviceFunctionDescriptor CreateFunction(string name, Torverex.Devices.Contracts.Internal.Configuration.Types.IDeviceFunctionType type, IDeviceFunctionAddressDescriptor addressDescriptor, IValueDataAddressMapping addressMapping, IDeviceFunctionChannelDescriptor channelDescriptor, Contracts.Internal.Configuration.IDeviceFunction2DMapping mapping2D)
        {
            var descriptor = new DeviceFunctionDescriptor(this, name, type, addressDescriptor, addressMapping, channelDescriptor, mapping2D);
            _elements.Add(descriptor);
            return descriptor;
        }
    }
}
