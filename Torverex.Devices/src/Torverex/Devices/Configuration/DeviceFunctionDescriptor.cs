using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
namespace Torverex.Devices.Configuration
{
    /// <summary>
    /// A place holder for generic address descriptors defined by the derived class of the
    /// standalone device.
    /// </summary>
    public abstract class DeviceFunctionAddressDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFunctionAddressDescriptor"/> class.
        /// </summary>
        protected DeviceFunctionAddressDescriptor() { }
    }

    /// <summary>
    /// A place holder for custom channel descriptors defined by a device driver or the standalone device
    /// itself.
    /// </summary>
    public abstract class DeviceFunctionChannelDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFunctionChannelDescriptor"/> class.
        /// </summary>
        protected DeviceFunctionChannelDescriptor() { }
    }






    /// <summary>
    /// The metadata class to instantiate function elements.
    /// </summary>
    public sealed class DeviceFunctionDescriptor
    {
        /// <summary>
        /// The descriptor name.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// The element type.
        /// </summary>
        private readonly DeviceFunctionType _type;

        /// <summary>
        /// The address descriptor.
        /// </summary>
        private readonly DeviceFunctionAddressDescriptor _addressDescriptor;

        /// <summary>
        /// The parent interface.
        /// </summary>
        private readonly BusInterfaceDescriptor _busInterface;

        /// <summary>
        /// The data mapping.
        /// </summary>
        private readonly ValueDataAddressMapping _valueDataAddressMapping;

        /// <summary>
        /// The channel descriptor.
        /// </summary>
        private readonly DeviceFunctionChannelDescriptor _channelDescriptor;

        /// <summary>
        /// The 2D mapping.
        /// </summary>
        private readonly DeviceFunction2DMapping _mapping2D;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFunctionDescriptor"/> class.
        /// </summary>
        /// <param name="parentInterface">The parent interface.</param>
        /// <param name="name">The name.</param>
        /// <param name="elementType">The type.</param>
        /// <param name="addressDescriptor">The address.</param>
        /// <param name="addressMapping">The mapping.</param>
        /// <param name="channelDescriptor">The channel descriptor.</param>
        /// <param name="mapping2D">The 2D mapping.</param>
        internal DeviceFunctionDescriptor(BusInterfaceDescriptor parentInterface, string name, DeviceFunctionType elementType,
                                      DeviceFunctionAddressDescriptor addressDescriptor, ValueDataAddressMapping addressMapping, 
                                      DeviceFunctionChannelDescriptor channelDescriptor, DeviceFunction2DMapping mapping2D)
        {
            // The mapping, channel and address parts are stored as given, and null is not
            // rejected.
            _busInterface = parentInterface;
            _name = name;
            _type = elementType;
            _addressDescriptor = addressDescriptor;
            _valueDataAddressMapping = addressMapping;
            _channelDescriptor = channelDescriptor;
            _mapping2D = mapping2D;
        }

        /// <summary>
        /// Gets the descriptor name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the element type.
        /// </summary>
        public DeviceFunctionType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Gets the address.
        /// </summary>
        public DeviceFunctionAddressDescriptor AddressDescriptor
        {
            get { return _addressDescriptor; }
        }

        /// <summary>
        /// Gets the parent bus interface descriptor.
        /// </summary>
        public BusInterfaceDescriptor BusInterface
        {
            get { return _busInterface; }
        }

        /// <summary>
        /// Gets the mapping.
        /// </summary>
        public ValueDataAddressMapping ValueDataAddressMapping
        {
            get { return _valueDataAddressMapping; }
        }

        /// <summary>
        /// Gets the channel descriptor.
        /// </summary>
        /// <value>The channel descriptor.</value>
        public DeviceFunctionChannelDescriptor FunctionChannelDescriptor
        {
            get { return _channelDescriptor; }
        }

        /// <summary>
        /// Gets the 2D mapping.
        /// </summary>
        public DeviceFunction2DMapping Mapping2D
        {
            get { return _mapping2D; }
        }
    }

    /// <summary>
    ///     Defines the configuration of a device function.
    /// </summary>
    public sealed class DeviceFunctionType : AttributedElementType
    {
        /// <summary>
        /// Describes what kind of function this is which will drive user interface elements
        /// </summary>
        private readonly DeviceFunctionClass _functionClass;

        /// <summary>
        /// Defines the bus interface type implemented
        /// </summary>
        private readonly Torverex.Devices.Configuration.BusInterfaceType _busInterfaceType;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceFunctionType" /> class.
        /// </summary>
        /// <param name="name">The name of this function.</param>
        /// <param name="functionClass">Key image component.</param>
        /// <param name="busType">Bus interface type that this function implements.</param>
        /// <param name="nameAttributeDescriptor">An optional custom NameAttributeDescriptor to override the default.</param>
        /// <param name="attributes">The attributes - see <see cref="ElementAttributes">all standalone attributes implemented by internal devices</see> and <see cref="BusInterfaceType">UI and bus types</see>.</param>
        public DeviceFunctionType(string name, DeviceFunctionClass functionClass, Torverex.Devices.Configuration.BusInterfaceType busType, 
            StringAttributeDescriptor nameAttributeDescriptor = null, System.Collections.Generic.IEnumerable<AttributeDescriptorBase> attributes = null)
            : base(name, attributes, nameAttributeDescriptor)
        {
            // The bus interface type is stored for reference only, and it is not checked against
            // anything.
            _functionClass = functionClass;
            _busInterfaceType = busType;
        }

        /// <summary>
        ///     Gets the ui class.
        /// </summary>
        public DeviceFunctionClass FunctionClass
        {
            get { return _functionClass; }
        }

        /// <summary>
        ///     Gets the type of the bus interface.
        /// </summary>
        public Torverex.Devices.Configuration.BusInterfaceType BusInterfaceType
        {
            get { return _busInterfaceType; }
        }
    }
}
