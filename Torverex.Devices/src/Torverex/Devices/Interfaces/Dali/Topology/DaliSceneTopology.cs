using System;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
// The DALI scene attribute types (serializer, accessor, descriptor), taken out of
// DaliBallastConfiguration.cs (whose device configurations wait for the live DALI devices)
// so they build on their own.
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    /// <summary>
    /// A singleton serializer that turns DaliDeviceSceneDefinition values into text and back for
    /// scene attributes.
    /// </summary>
    public sealed class DaliDeviceSceneDefinitionSerializer : IValueTypeSerializer<DaliDeviceSceneDefinition>
    {
        private DaliDeviceSceneDefinitionSerializer()
        {
        }

        // The singleton instance of this class.
        public static readonly DaliDeviceSceneDefinitionSerializer Instance = new DaliDeviceSceneDefinitionSerializer();

        #region Implementation of the IAttributeSerializer<DaliDeviceSceneDefinition> interface

        public string GetTextValue(DaliDeviceSceneDefinition value)
        {
            return value.ToString();
        }

        #endregion Implementation of the IAttributeSerializer<DaliDeviceSceneDefinition> interface

        #region Implementation of the IValueTypeSerializer<DaliDeviceSceneDefinition> interface

        public bool ParseTextValue(string textValue, bool requiresValue, DaliDeviceSceneDefinition fallbackValue, out DaliDeviceSceneDefinition value)
        {
            // Unlike the address serializer, this one always reports success and never uses
            // fallbackValue or requiresValue. Whatever DaliDeviceSceneDefinition.Parse does with
            // bad or empty text decides the result.
            value = DaliDeviceSceneDefinition.Parse(textValue);
            return true;
        }

        #endregion Implementation of the IAttributeSerializer<DaliDeviceSceneDefinition> interface
    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    // An attribute accessor for a DaliDeviceSceneDefinition value.
    internal sealed class DaliSceneAttributeAccessor : AttributeAccessor<DaliDeviceSceneDefinition>
    {
        /// <summary>
        /// Takes any AttributeDescriptor of scene definitions, not only
        /// DaliSceneAttributeDescriptor.
        /// </summary>
        internal DaliSceneAttributeAccessor(IAttributedElement element, AttributeDescriptor<DaliDeviceSceneDefinition> attribute)
            : base(element, attribute)
        {
        }
    }
}
namespace Torverex.Devices.Interfaces.Dali.Topology
{
    /// <summary>
    /// A descriptor for scene attributes that uses the shared scene serializer.
    /// </summary>
    public sealed class DaliSceneAttributeDescriptor : AttributeDescriptor<DaliDeviceSceneDefinition>
    {
        public DaliSceneAttributeDescriptor(string identifier, string description, DaliDeviceSceneDefinition initialValue)
            : base(identifier, description, initialValue, DaliDeviceSceneDefinitionSerializer.Instance)
        {

        }

        /// <summary>
        /// Each owner element gets its own scene accessor bound to this descriptor.
        /// </summary>
        public override IAttributeAccessorBase CreateAttribute(IAttributedElement owner)
        {
            return new DaliSceneAttributeAccessor(owner, this);
        }
    }
}
