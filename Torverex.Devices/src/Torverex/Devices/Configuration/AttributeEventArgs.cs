using System;
using Torverex.Base.Data.Serialization;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Configuration
{
	/// <summary>
	/// The event args class for attribute related events.
	/// </summary>
	public sealed class AttributeEventArgs : EventArgs
	{
        /// <summary>
        /// The attribute.
        /// </summary>
        private readonly AttributeAccessorBase _attribute;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeEventArgs"/> class.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public AttributeEventArgs(AttributeAccessorBase attribute)
        {
            _attribute = attribute;
        }

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        /// <value>The attribute.</value>
        public AttributeAccessorBase Attribute
        {
            get { return _attribute; }
        }
    }

	/// <summary>
	/// The observable attribute that represents a Bool.
	/// </summary>
	public sealed class BoolAttribute : AttributeAccessor<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoolAttribute"/> class.
        /// </summary>
        /// <param name="owner">The element this attribute belongs to.</param>
        /// <param name="descriptor">The descriptor.</param>
        public BoolAttribute(AttributedElement owner, BoolAttributeDescriptor descriptor)
			: base(owner, descriptor)
		{
		}
	}

	/// <summary>
	/// The metadata for a Bool.
	/// </summary>
	public sealed class BoolAttributeDescriptor : AttributeDescriptor<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoolAttributeDescriptor"/> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="description">The description.</param>
        /// <param name="initialValue">The initial value.</param>
        public BoolAttributeDescriptor(string identifier, string description, bool initialValue)
			: base(identifier, description, initialValue, BoolSerializer.Instance)
		{
		}

        /// <summary>
        /// Creates a new instance of the acccessor class that belongs
        /// to the attribute for a given attributed element.
        /// </summary>
        /// <returns>The attribute accessor.</returns>
        public override AttributeAccessorBase CreateAttribute(AttributedElement owner)
		{
			// Each call creates a new accessor for the given owner.
			return new BoolAttribute(owner, this);
		}
	}

    /// <summary>
    ///     A Torverex System Bus that forms a connection between Bus Interfaces
    /// </summary>
    public sealed class Bus : AttributedElement
    {
        /// <summary>
        /// The available roles.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<BusRole> _roles;

        /// <summary>
        /// The list of roles.
        /// </summary>
        private readonly System.Collections.Generic.List<BusRole> _roleList = new System.Collections.Generic.List<BusRole>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Bus"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="type">The type.</param>
        internal Bus(SystemModel model, BusType type) : base(model, type, Guid.NewGuid())
        {
            // The base constructor has already run, so Type is available for InitializeRoles here.
            InitializeRoles();
            _roles = _roleList.AsReadOnly();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Bus"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="type">The type.</param>
        /// <param name="id">The identifier.</param>
        internal Bus(SystemModel model, BusType type, Guid id) : base(model, type, id)
        {
            InitializeRoles();
            _roles = _roleList.AsReadOnly();
        }

        /// <summary>
        /// Gets a collection of all roles (currently unconnected) of this bus.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<BusRole> Roles
        {
            get { return _roles; }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public new BusType Type
        {
            get { return (BusType) base.Type; }
        }

        /// <summary>
        /// Gets the bus role associated with a specified descriptor.That function is mainly meant for
        /// internal use.
        /// </summary>
        public BusRole GetRole(BusRoleDescriptor descriptor)
        {
            for (int i = 0; i < _roleList.Count; ++i)
            {
                BusRole role = _roleList[i];
                // Role descriptors are compared by reference.
                if (role.Description == descriptor)
                {
                    return role;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a bus role defined on this bus that has the specified name.
        /// </summary>
        public BusRole FindRole(string name)
        {
            for (int i = 0; i < _roleList.Count; ++i)
            {
                BusRole role = _roleList[i];
                // The first role whose name matches is returned. If no role matches, the result is
                // null.
                if (role.Description.Name == name)
                {
                    return role;
                }
            }

            return null;
        }

        /// <summary>
        ///     Initializes the role list.
        /// </summary>
        private void InitializeRoles()
        {
            // The Type.Roles array may not be null, or the foreach will throw.
            foreach (BusRoleDescriptor descriptor in Type.Roles)
            {
                // One role is created for each role descriptor, in the order of the type's array.
                _roleList.Add(new BusRole(this, descriptor));
            }
        }
    }

	/// <summary>
	/// The EventArgs used for bus related events.
	/// </summary>
	public sealed class BusEventArgs : EventArgs
    {
        /// <summary>
        /// The bus.
        /// </summary>
        private readonly Bus _bus;

        /// <summary>
        /// Initializes a new instance of the <see cref="BusEventArgs"/> class.
        /// </summary>
        /// <param name="bus">The bus.</param>
        public BusEventArgs(Bus bus)
        {
            _bus = bus;
        }

        /// <summary>
        /// Gets the bus.
        /// </summary>
        /// <value>The bus.</value>
        public Bus Bus
        {
            get { return _bus; }
        }
    }

    /// <summary>
    /// A bus interface element that is attached to a standalone device in the hierarchy. Each bus
    /// interface descriptor could be instantiated many times within a single standalone devices.
    /// </summary>
    /// <threadsafety static="true" instance="true" />
    public sealed class BusInterface : AttributedElement, A.UHE
	{
        /// <summary>
        /// The role that this bus interface plays on its bus
        /// </summary>
        private BusRole _busRole;

        /// <summary>
        /// The device.
        /// </summary>
        private readonly SystemDevice _device;

        /// <summary>
        /// The descriptor.
        /// </summary>
        private readonly BusInterfaceDescriptor _descriptor;

        /// <summary>
        /// The function collection.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<DeviceFunction> _functionCollection;

        /// <summary>
        /// The role that is currently allowed to attach or detach this interface.
        /// </summary>
        private BusRole _currentRole;

        /// <summary>
        /// The functions.
        /// </summary>
        private readonly System.Collections.Generic.List<DeviceFunction> _functions =
            new System.Collections.Generic.List<DeviceFunction>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BusInterface"/> class.
        /// </summary>
        /// <param name="device">The device, this interface belongs to.</param>
        /// <param name="descriptor">The descriptor.</param>
        internal BusInterface(SystemDevice device, BusInterfaceDescriptor descriptor)
            : base(device.Model, descriptor.Type, Guid.Empty, descriptor.Attributes)
		{
			// The constructor passes Guid.Empty, so the ID keeps its initial value.
			_device = device;
			_descriptor = descriptor;
			// The read-only wrapper follows later AddFunction calls.
			_functionCollection = _functions.AsReadOnly();
		}

		/// <summary>
		/// Gets the device this interface belongs to.
		/// </summary>
		public SystemDevice Device
		{
			get { return _device; }
		}

        /// <summary>
        /// Gets the descriptor for this bus interface.
        /// </summary>
        public BusInterfaceDescriptor Descriptor
        {
            get { return _descriptor; }
        }

		/// <summary>
		/// Gets the function elements of this bus interface.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<DeviceFunction> Functions
		{
			get { return _functionCollection; }
		}

        /// <summary>
        /// Gets or sets the bus that this interface is connected to.
        /// </summary>
        public BusRole BusConnection
        {
            get => _busRole;

            set
			{
				// If the same role is assigned again, nothing happens.
				if (_busRole != value)
				{
					// Let the current role remove us
					((A.UHE)this).E = _busRole;
					_busRole?.RemoveInterface(this);

					// Let the new role add us
					((A.UHE)this).E = value;
					// A new role of the wrong interface type throws, after the old role has
					// already been removed. In that case the gate is not reset to null.
					value?.AddInterface(this);

					((A.UHE)this).E = null;
				}
			}
		}

        /// <summary>
        /// Allows only our friends to get to our attached role properties.
        /// </summary>
        /// <remarks>The role property should never be NULL while a role adds or removes this interface.</remarks>
        BusRole A.UHE.E { get { return _currentRole; } set { _currentRole = value; } }

        /// <summary>
        /// Directly sets this interface's associated bus role - ONLY to be used in specific cases (ie InstalledDevice)
        /// </summary>
        /// <remarks>Will throw an exception if the value being set is NOT equal to the role currently allowed to change it</remarks>
        BusRole A.UHE.I
        {
            set
            {
                if (value != null)
                {
                    // Only the role currently stored in the gate may connect this interface, and
                    // any other role throws.
                    if (value != ((A.UHE)this).E)
                    {
                        throw new UnauthorizedAccessException(A.KAE.H(69447));
                    }

                    _busRole = value;
                }
                else
                {
                    // Disconnecting is allowed only while the gate holds the role this interface
                    // is connected to.
                    if (_busRole != ((A.UHE)this).E)
                    {
                        throw new UnauthorizedAccessException(A.KAE.H(69615));
                    }

                    _busRole = null;
                }
            }
        }

        /// <summary>
		/// Finds a function of this bus interface that has the specified name.
		/// </summary>
		public DeviceFunction FindFunction(string name)
		{
			for (int i = 0; i < _functions.Count; ++i)
			{
				DeviceFunction function = _functions[i];
				// Functions are matched by their descriptor name, and the first match is returned.
				if (function.Descriptor.Name == name)
				{
					return function;
				}
			}

			return null;
		}

		/// <summary>
		/// Called by the device builder to create a new function element descriptor as child of
		/// this bus interface element.
		/// </summary>
		internal DeviceFunction AddFunction(DeviceFunctionDescriptor descriptor)
		{
			var e = new DeviceFunction(this, descriptor);
			_functions.Add(e);
			return e;
		}
	}

	/// <summary>
	/// The metadata class to instantiate bus interface elements.
	/// </summary>
	public sealed class BusInterfaceDescriptor
	{
		/// <summary>
		/// The descriptor name.
		/// </summary>
		private readonly string _name;

		/// <summary>
		/// The bus interface type.
		/// </summary>
		private readonly BusInterfaceType _type;

		/// <summary>
		/// The element collection.
		/// </summary>
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<DeviceFunctionDescriptor> _elements;

		/// <summary>
		/// The attributes collection.
		/// </summary>
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<AttributeDescriptorBase> _attributes;

		/// <summary>
		/// The description.
		/// </summary>
		private readonly string _description;

		/// <summary>
		/// The attribute descriptors.
		/// </summary>
		private readonly System.Collections.Generic.List<AttributeDescriptorBase> _attributeList =
			new System.Collections.Generic.List<AttributeDescriptorBase>();

		/// <summary>
		/// The functions
		/// </summary>
		private readonly System.Collections.Generic.List<DeviceFunctionDescriptor> _functions =
			new System.Collections.Generic.List<DeviceFunctionDescriptor>();

		/// <summary>
		/// Initializes a new instance of the <see cref="BusInterfaceDescriptor"/> class.
		/// </summary>
		/// <param name="type">The bus interface type.</param>
		/// <param name="name">The name.</param>
		/// <param name="attributes">The attributes.</param>
		/// <param name="description">The description.</param>
		public BusInterfaceDescriptor(BusInterfaceType type, string name,
            System.Collections.Generic.IEnumerable<AttributeDescriptorBase> attributes = null, string description = null)
		{
			_name = name;
			_description = description;
			_type = type;
			// The Elements wrapper follows later CreateFunction calls.
			_elements = _functions.AsReadOnly();
			if (attributes != null)
			{
				_attributeList.AddRange(attributes);
			}

			_attributes = _attributeList.AsReadOnly();
		}

		/// <summary>
		/// Gets the descriptor name.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets the bus interface type.
		/// </summary>
		public BusInterfaceType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Gets a collection of descriptors for the child elements.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<DeviceFunctionDescriptor> Elements
		{
			get { return _elements; }
		}

		/// <summary>
		/// Gets a collection of descriptors for all attributes of this element descriptor.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<AttributeDescriptorBase> Attributes
		{
			get { return _attributes; }
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		public string Description
		{
			get { return _description; }
		}

		/// <summary>
		/// Creates a device interface function and attaches it to this bus interface
		/// </summary>
		public DeviceFunctionDescriptor CreateFunction(string name, DeviceFunctionType type,
													   DeviceFunctionAddressDescriptor addressDescriptor,
													   ValueDataAddressMapping addressMapping,
													   DeviceFunctionChannelDescriptor channelDescriptor,
													   DeviceFunction2DMapping mapping2D)
		{
			// A new descriptor is added on every call, even when another one already has the same
			// name.
			var e = new DeviceFunctionDescriptor(this, name, type, addressDescriptor, addressMapping, channelDescriptor, mapping2D);
			_functions.Add(e);
			return e;
		}
	}

    /// <summary>
    ///     A bus interface defines a generic interface with attributes with on a bus
    /// </summary>
    public sealed class BusInterfaceType : AttributedElementType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BusInterfaceType"/> class.
        /// </summary>
        /// <param name="name">The unique name of this interface type.</param>
        /// <param name="attributes">The attributes of this interface - see <see cref="ElementAttributes"/> (optional).</param>
        /// <param name="nameAttributeDescriptor">An optional custom NameAttributeDescriptor to override the default.</param>
        public BusInterfaceType(string name,
            System.Collections.Generic.IEnumerable<AttributeDescriptorBase> attributes, StringAttributeDescriptor nameAttributeDescriptor = null)
            : base(name, attributes, nameAttributeDescriptor)
        {
        }
    }

	/// <summary>
    /// A bus connection point to which exactly one <see cref="BusInterface"/> instance
    /// can be attached to in order to create a physical connection between a bus interface
	/// and a bus.
    /// </summary>
    public sealed class BusRole
    {
        /// <summary>
        /// The bus.
        /// </summary>
        private readonly Bus _bus;

        /// <summary>
        /// The descriptor.
        /// </summary>
        private readonly BusRoleDescriptor _descriptor;

        /// <summary>
        /// The currently connected interfaces.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<BusInterface> _interfaces =
            new System.Collections.Generic.HashSet<BusInterface>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BusRole"/> class.
        /// </summary>
        /// <param name="bus">The associated bus element.</param>
        /// <param name="descriptor">The connection point descriptor.</param>
        public BusRole(Bus bus, BusRoleDescriptor descriptor)
        {
            _bus = bus;
            _descriptor = descriptor;
        }

        /// <summary>
        /// A collection of all devices currently connected to this bus.
        /// </summary>
        public System.Collections.Generic.IEnumerable<BusInterface> Devices
        {
            get { return _interfaces; }
        }

        /// <summary>
        /// Gets the bus this connection is created on.
        /// </summary>
        public Bus Bus
        {
            get { return _bus; }
        }

        /// <summary>
        /// Gets a reference to the descriptor of this connection.
        /// </summary>
        public BusRoleDescriptor Description
        {
            get { return _descriptor; }
        }

        /// <summary>
        /// Determines whether the role (still) has any attached devices
        /// </summary>
        /// <returns>true if there are any active attachments</returns>
        public bool IsConnected()
        {
            return (_interfaces.Count > 0);
        }

        /// <summary>
        /// Called by a bus interface for adding itself as a new bus member.
        /// </summary>
        internal void AddInterface(BusInterface busInterface)
        {
            // The interface type is matched by reference. A mismatch throws before anything
            // changes.
            if (busInterface.Descriptor.Type == Description.InterfaceType)
            {
                // If the interface is already on this role, the call changes nothing and raises no
                // event.
                if (busInterface.BusConnection != this)
                {
                    _interfaces.Add(busInterface);
                    ((A.UHE)busInterface).I = this;
                    // The model is notified after both sides of the link are updated.
                    Bus.Model.H(this, busInterface);
                }
            }
            else
            {
                throw new ArgumentException(A.KAE.H(69060));
            }
        }

        /// <summary>
        /// Called by a bus interface for removing itself from a bus.
        /// </summary>
        internal void RemoveInterface(BusInterface busInterface)
        {
            // Removing an interface that is not connected to this role does nothing.
            if (busInterface.BusConnection == this)
            {
                _interfaces.Remove(busInterface);
                ((A.UHE)busInterface).I = null;
                Bus.Model.E(this, busInterface);
            }
        }
    }
	
	/// <summary>
	/// Defines a connection point on a bus to which a <see cref="BusInterface"/> can
	/// be connected.
	/// </summary>
	public sealed class BusRoleDescriptor
	{
		/// <summary>
		/// The name of this connection point.
		/// </summary>
		private readonly string _name;

		/// <summary>
		/// The interface type.
		/// </summary>
		private readonly Torverex.Devices.Configuration.BusInterfaceType _interfaceType;

        /// <summary>
        /// The cardinality.
        /// </summary>
        private readonly int _cardinality;

        /// <summary>
        /// Initializes a new instance of the <see cref="BusRoleDescriptor"/> class.
        /// </summary>
        /// <param name="name">The connection point name.</param>
        /// <param name="interfaceType">The interface type - only <see cref="BusInterface"/>s with this type can be connected.</param>        
        public BusRoleDescriptor(string name, Torverex.Devices.Configuration.BusInterfaceType interfaceType,
            int cardinality = int.MaxValue)
		{
			_name = name;
			_interfaceType = interfaceType;
            // The default int.MaxValue means no limit. Nothing shown here enforces the cardinality
            // when interfaces are added.
            _cardinality = cardinality;
		}

		/// <summary>
		/// Gets the connection point name.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets the interface type - only <see cref="BusInterface"/>s with this type can be connected.
		/// </summary>
		public Torverex.Devices.Configuration.BusInterfaceType InterfaceType
		{
			get { return _interfaceType; }
		}

        /// <summary>
        /// Gets a value indicating the maximum number of devices that can use this role
        /// </summary>
        public int Cardinality
        {
            get { return _cardinality; }
        }
    }

    /// <summary>
    /// The EventArgs for BusRole based events.
    /// </summary>
    public sealed class BusRoleEventArgs : EventArgs
    {
        /// <summary>
        /// The bus role.
        /// </summary>
        private readonly BusRole _busRole;

        /// <summary>
        /// The bus interface.
        /// </summary>
        private readonly BusInterface _busInterface;

        /// <summary>
        /// Initializes a new instance of the <see cref="BusRoleEventArgs"/> class.
        /// </summary>
        /// <param name="busRole">The bus role.</param>
        /// <param name="busInterface">The bus interface.</param>
        public BusRoleEventArgs(BusRole busRole, BusInterface busInterface)
        {
            _busRole = busRole;
            _busInterface = busInterface;
        }

        /// <summary>
        /// Gets the bus role.
        /// </summary>
        /// <value>The bus role.</value>
        public BusRole BusRole
        {
            get { return _busRole; }
        }

        /// <summary>
        /// Gets the bus interface.
        /// </summary>
        /// <value>The bus interface.</value>
        public BusInterface BusInterface
        {
            get { return _busInterface; }
        }
    }

    /// <summary>
    /// The bus type defines all metadata for a generic bus.
    /// </summary>
    public sealed class BusType : AttributedElementType
    {
        /// <summary>
        /// The roles.
        /// </summary>
        private readonly Torverex.Devices.Configuration.BusRoleDescriptor[] _roles;

        /// <summary>
        /// Initializes a new instance of the <see cref="BusType"/> class.
        /// </summary>
        /// <param name="name">The type name.</param>
        /// <param name="roles">The roles.</param>
        /// <param name="attributes">The collection of attributes of this bus type.</param>
        /// <param name="nameAttributeDescriptor">An optional custom NameAttributeDescriptor to override the default.</param>
        public BusType(string name, Torverex.Devices.Configuration.BusRoleDescriptor[] roles,
            System.Collections.Generic.IEnumerable<AttributeDescriptorBase> attributes, StringAttributeDescriptor nameAttributeDescriptor = null)
            : base(name, attributes, nameAttributeDescriptor, true)
        {
            // The roles array is stored without a copy, so changes made by the caller will show up
            // in Roles.
            _roles = roles;
        }

        /// <summary>
		/// Gets the connection points of busses of this type.
		/// </summary>
		public System.Collections.Generic.IEnumerable<BusRoleDescriptor> Roles
        {
            get { return _roles; }
        }
    }
}
