/*
 * Uint attribute whose value the range accessor keeps between the descriptor's bounds. This class
 * only binds the type.
 */
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Attributes
{
  internal sealed class UintAttribute : RangeAttributeAccessor<uint>
  {
    public UintAttribute(
      IAttributedElement owner,
      IUintAttributeDescriptor descriptor)
      : base(owner, descriptor)
    {
    }
  }
}
