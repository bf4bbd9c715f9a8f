/*
 * Double property accessor that clamps every write into the descriptor's MinValue..MaxValue range
 * when the descriptor is a DoublePropertyDescriptor, then passes it to the base only if it differs
 * from the stored value. For example, with range 0..10, setting 12 stores 10. Other descriptor
 * types are not clamped.
 */
using System;
using Torverex.Contracts.Internal.Devices;

namespace Torverex.Base.Devices
{
  internal sealed class DoublePropertyAccessor : PropertyAccessor<double>
  {
    public DoublePropertyAccessor(PropertyDescriptor<double> descriptor)
      : base(descriptor)
    {
      // Goes through the setter so the initial value is clamped too.
      Value = descriptor.InitialValue;
    }

    public override double Value
    {
      get { return base.Value; }
      set
      {
        if (Descriptor is DoublePropertyDescriptor numericValueDescriptor)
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

        // double.Epsilon is the smallest positive double, so only an exactly equal value is
        // skipped; a NaN difference compares false and is never stored.
        if (Math.Abs(base.Value - value) > double.Epsilon)
        {
          base.Value = value;
        }
      }
    }
  }
}
