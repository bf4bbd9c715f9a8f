/*
 * Two typed attribute accessors link an attributed element to a descriptor: one for a DALI device
 * address and one for a DALI device scene definition. Each constructor only passes the owner and
 * descriptor to the AttributeAccessor base, so any behaviour of these accessors comes from that
 * base class.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;

namespace Torverex.Devices.Configuration
{
  /// <summary>
  /// DALI device address
  /// </summary>
  internal sealed class DaliDeviceAddressAttribute :
    AttributeAccessor<DaliDeviceAddress>
  {
    /// <summary>
    /// Requires the address-specific descriptor type, whereas the scene accessor below accepts any
    /// AttributeDescriptor of its value type.
    /// </summary>
    public DaliDeviceAddressAttribute( AttributedElement owner, DaliDeviceAddressAttributeDescriptor attributeDescriptor )
      : base( owner, attributeDescriptor )
    {
    }
  }

  /// <summary>
  /// Represents a definition for a DALI device's scene.
  /// </summary>
  internal sealed class DaliDeviceSceneDefinitionAttribute :
    AttributeAccessor<DaliDeviceSceneDefinition>
  {
    public DaliDeviceSceneDefinitionAttribute( AttributedElement owner,        
      AttributeDescriptor<DaliDeviceSceneDefinition> attributeDescriptor )
      : base( owner, attributeDescriptor )
    {
    }
  }
}
