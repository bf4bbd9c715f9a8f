/*
 * Adds clamping to an attribute accessor for comparable values. The bounds come from the
 * descriptor, writes to Value are pulled into them, and narrowing a bound pulls the current value
 * along. Change events fire only when the stored value actually changes.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

using System;

namespace Torverex.Devices.Configuration.Accessors
{
  internal abstract class RangeAttributeAccessor<TValueType> 
    : AttributeAccessor<TValueType>, IRangeAttributeAccessor<TValueType> 
    where TValueType : IComparable<TValueType>
  {
    private TValueType _minValue;
    private TValueType _maxValue;

    protected RangeAttributeAccessor(IAttributedElement owner, IRangeAttributeDescriptor<TValueType> descriptor) 
      : base(owner, descriptor)
    {
      _minValue = descriptor.MinValue;
      _maxValue = descriptor.MaxValue;
    }

    public override TValueType Value
    {
      get
      {
        return _value;
      }
      set
      {
        // Min is checked before max, so if MinValue ever exceeds MaxValue the result is MaxValue.
        // Example: with bounds 0..100, writing 150 stores 100, and writing 100 again raises no
        // events.
        if (value.CompareTo(_minValue) < 0)
        {
          value = _minValue;
        }
        if (value.CompareTo(_maxValue) > 0)
        {
          value = _maxValue;
        }
        if (_value.CompareTo(value) != 0)
        {
          FireChanging();
          _value = value;
          FireChanged();
        }
      }
    }

    public TValueType MaxValue
    {
      get { return _maxValue; }
      set
      {
        _maxValue = value;
        // Goes through the Value setter so that Changing and Changed fire. Raising a bound never
        // moves the value.
        if (_value.CompareTo(_maxValue) > 0)
        {
          Value = _maxValue;
        }
      }
    }

    public TValueType MinValue
    {
      get { return _minValue; }
      set
      {
        _minValue = value;
        if (_value.CompareTo(_minValue) < 0)
        {
          Value = _minValue;
        }
      }
    }
  }
}
