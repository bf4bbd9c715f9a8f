/*
 * Stores a GuidDescriptionPair configuration value. The constructor takes the concrete
 * GuidDescriptionPairAttributeDescriptor rather than an interface, and all behavior is inherited
 * unchanged from AttributeAccessor.
 */
using Torverex.Base.Data;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace Torverex.Devices.Configuration.Attributes
{
	public class GuidDescriptionPairAttribute : AttributeAccessor<GuidDescriptionPair>
	{
		public GuidDescriptionPairAttribute(IAttributedElement owner, GuidDescriptionPairAttributeDescriptor descriptor)
			: base(owner, descriptor)
		{
		}
	}
}
