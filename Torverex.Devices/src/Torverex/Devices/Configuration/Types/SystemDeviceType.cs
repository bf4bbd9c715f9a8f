/*
 * Describes a device type: manufacturer, display names, suggested instance name, numeric code,
 * icon identifier, legacy flag and a mutable layout descriptor. Bus interfaces are created through
 * CreateBusInterface, which also gathers the function classes each interface connects to into one
 * list without duplicates. Both lists are exposed only through read-only wrappers made once in the
 * constructor, so readers see every later addition.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Configuration.Types
{
    internal sealed class SystemDeviceType : AttributedElementType, ISystemDeviceType
    {
        private readonly string _manufacturer;
        private readonly string _manufacturerDisplayName;
        private readonly string _displayName;
        private readonly string _suggestedName;
        private readonly int _oemCode;
        private readonly string _iconIdentifier;
        private readonly bool _isLegacy;

        /// <summary>
        /// Grows only through CreateBusInterface, in call order.
        /// </summary>
        private readonly List<IBusInterfaceDescriptor> _busInterfaces = new List<IBusInterfaceDescriptor>();
        /// <summary>
        /// Holds each function class at most once, as tested by List.Contains.
        /// </summary>
        private readonly List<IDeviceFunctionClass> _connectedFunctionClasses = new List<IDeviceFunctionClass>();
        private readonly ReadOnlyCollection<IBusInterfaceDescriptor> _readOnlyBusInterfaces;
        private readonly ReadOnlyCollection<IDeviceFunctionClass> _readOnlyConnectedFunctionClasses;

        /// <summary>
        /// The only field that can be replaced after construction, through the LayoutDescriptor
        /// setter.
        /// </summary>
        private ILayoutDescriptor _layoutDescriptor;

        /// <summary>
        /// id is stored as OemCode and is 0 when omitted.
        /// </summary>
        public SystemDeviceType(string manufacturer, string manufacturerDisplayName, string name, string displayName, string iconIdentifier, bool isLegacy, IEnumerable<IAttributeDescriptorBase> attributes, IStringAttributeDescriptor nameAttributeDescriptor = null, int id = 0, string suggestedName = null)
            : base(name, attributes, nameAttributeDescriptor, true)
        {
            _manufacturer = manufacturer;
            // A null or empty display name falls back to manufacturer; for example, manufacturer
            // "M" with manufacturerDisplayName "" gives "M".
            _manufacturerDisplayName = !string.IsNullOrEmpty(manufacturerDisplayName) ? manufacturerDisplayName : manufacturer;
            _displayName = !string.IsNullOrEmpty(displayName) ? displayName : name;
            _readOnlyBusInterfaces = _busInterfaces.AsReadOnly();
            _readOnlyConnectedFunctionClasses = _connectedFunctionClasses.AsReadOnly();
            _iconIdentifier = iconIdentifier;
            _isLegacy = isLegacy;
            _oemCode = id;
            // This reads DisplayName and so relies on _displayName being set a few lines above.
            // With name "N", displayName null and suggestedName null, both DisplayName and
            // SuggestedName become "N".
            _suggestedName = !string.IsNullOrEmpty(suggestedName) ? suggestedName : DisplayName;
        }

        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
        }

        public string ManufacturerDisplayName
        {
            get
            {
                return _manufacturerDisplayName;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        public string SuggestedName
        {
            get
            {
                return _suggestedName;
            }
        }

        public int OemCode
        {
            get
            {
                return _oemCode;
            }
        }

        public string IconIdentifier
        {
            get { return _iconIdentifier; }
        }

        public bool IsLegacy
        {
            get { return _isLegacy; }
        }

        public ReadOnlyCollection<IBusInterfaceDescriptor> BusInterfaces
        {
            get
            {
                return _readOnlyBusInterfaces;
            }
        }

        public ReadOnlyCollection<IDeviceFunctionClass> ConnectedFunctionClasses
        {
            get
            {
                return _readOnlyConnectedFunctionClasses;
            }
        }

        public ILayoutDescriptor LayoutDescriptor
        {
            get
            {
                return _layoutDescriptor;
            }

            set
            {
                _layoutDescriptor = value;
            }
        }

        /// <summary>
        /// Merges connectedFunctionClasses into the shared list and then always creates and appends
        /// a new bus interface, even if the name repeats an existing one.
        /// </summary>
        public IBusInterfaceDescriptor CreateBusInterface(IBusInterfaceType type, string name, IDeviceFunctionClass[] connectedFunctionClasses = null, IEnumerable<IAttributeDescriptorBase> attributes = null, string description = null)
        {
            if (connectedFunctionClasses != null)
            {
                for (int i = 0; i < connectedFunctionClasses.Length; i++)
                {
                    // Checking against the growing list also drops repeats inside one input array.
                    // For example, passing [A, B, A] when A is already held adds only B.
                    if (!_connectedFunctionClasses.Contains(connectedFunctionClasses[i]))
                    {
                        _connectedFunctionClasses.Add(connectedFunctionClasses[i]);
                    }
                }
            }

            var busInterface = new BusInterfaceDescriptor(type, name, attributes, description);
            _busInterfaces.Add(busInterface);
            return busInterface;
        }
    }
}
