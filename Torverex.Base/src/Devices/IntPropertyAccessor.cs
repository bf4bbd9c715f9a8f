/*
 * Integer property accessor that clamps every write into the descriptor's MinValue..MaxValue when
 * the descriptor is an IntPropertyDescriptor, leaving other descriptors unclamped. For example,
 * with range 1..5, setting 0 stores 1 and setting 9 stores 5. Only a changed value reaches the
 * base setter.
 */
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Base.Devices
{
  internal sealed class IntPropertyAccessor : PropertyAccessor<int>
  {
    public IntPropertyAccessor(PropertyDescriptor<int> descriptor)
      : base(descriptor)
    {
      // Goes through the setter so the initial value is clamped.
      Value = descriptor.InitialValue;
    }

    public override int Value
    {
      get { return base.Value; }
      set
      {
        if (Descriptor is IntPropertyDescriptor numericValueDescriptor)
        {
          if (value < numericValueDescriptor.MinValue)
          {
            value = numericValueDescriptor.MinValue;
          }

          if (value > numericValueDescriptor.MaxValue)
          {
            value = numericValueDescriptor.MaxValue;
          }
        }

        // Skips the base setter when the clamped value equals the stored one, so repeated writes
        // of the same number do nothing.
        if (base.Value != value)
        {
          base.Value = value;
        }
      }
    }
  }
}
