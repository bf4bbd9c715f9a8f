/*
 * Int attribute whose value the range accessor holds within the descriptor's minimum and maximum.
 * This class only binds the type.
 */
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Attributes
{
  internal sealed class IntegerAttribute : RangeAttributeAccessor<int>
  {
    public IntegerAttribute(
      IAttributedElement owner,
      IIntegerAttributeDescriptor descriptor)
      : base(owner, descriptor)
    {
    }
  }
}
