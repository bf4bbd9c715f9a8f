using System;

using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Exceptions;

namespace Torverex.Devices.Contracts.Internal.Configuration.Accessors
{
  /// <summary>
  /// The base interface for implementing getter and setter accessor interfaces to the underlying attributes. This interface
  /// is used for generic attribute accessing.
  /// </summary>
  public interface IAttributeAccessorBase
  {
    /// <summary>
    /// Gets the owning device or bus of the attribute which is access from the attribute.
    /// </summary>
    IAttributedElement Owner { get; }

    /// <summary>
    /// Returns the text representation of this attribute 
    /// </summary>
    string TextValue { get; }

    /// <summary>
    /// Gets the descriptor for this attribute.
    /// </summary>
    IAttributeDescriptorBase Descriptor { get; }

    /// <summary>
    /// Gets the system model.
    /// </summary>
    ISystemModel Model { get; }

    /// <summary>
    /// Tries to parse the string representation value and set the attribute accordingly.
    /// </summary>
    /// <param name="value">String representation of the value.</param>
    /// <returns>Returns (boolean) the result.</returns>
    bool TryParse(string value);

    /// <summary>
    /// Gets the value type of the attribute.
    /// </summary>
    /// <returns>Returns (Type) the result.</returns>
    Type GetValueType();

    /// <summary>
    /// Resets the value of this attribute to the descriptors default value.
    /// </summary>
    void ResetValue();

    /// <summary>
    /// Returns the current value of the attribute. Different from Value 
    /// in that the value is boxed and does not need to be consumed in a certain context.
    /// </summary>
    /// <returns>Returns (object) the result.</returns>
    object GetValue();

    /// <summary>
    /// Sets the value for this attribute.
    /// </summary>
    /// <param name="value">Value of this attribute.</param>
    void SetValue(object value);

    /// <summary>
    /// Sets the attribute value without any checks and callbacks (do not use it!).
    /// </summary>
    /// <param name="value">Value of this attribute.</param>
    void SetValueForceUpdate(object value);
  }

  /// <summary>
  /// Generic interface to provide strongly typed setter and getter operations onto the underlying attribute.
  /// </summary>
  /// <typeparam name="TValueType">The attribute value type.</typeparam>
  public interface IAttributeAccessor<TValueType> : IAttributeAccessorBase
  {
    /// <summary>
    /// The value of the attribute. Depending on the AttributeDescriptor the value can be validated 
    /// against either IValuesAttributeDescriptor or IRangeAttributeDescriptor. Typically when a 
    /// ValuesAttributeDescriptor is specified, an exception is throw if the value is not part of 
    /// the valid set, when RangeAttributeDescriptor is specified, the value is saturated to the 
    /// min, max range.
    /// </summary>
    /// <exception cref="MinimumMaximumAboveBelowException">Value is saturated to value.</exception>
    TValueType Value { get; set; }
  }

  /// <summary>
  /// Provides acccess to underlying attributes which are range attribute descriptors. Thus it provides
  /// strongly typed operations onto this attribute and acces to the MinValue and MaxValue.
  /// 
  /// This interface wraps an <see cref="IValuesAttributeDescriptor"/>
  /// </summary>
  /// <typeparam name="TValueType">The attribute value type.</typeparam>
  public interface IRangeAttributeAccessor<TValueType> : IAttributeAccessor<TValueType>
    where TValueType : IComparable<TValueType>
  {
    /// <summary>
    /// Gets or sets the maximum value.
    /// </summary>
    TValueType MaxValue { get; set; }

    /// <summary>
    /// Gets or sets the minimum value.
    /// </summary>
    TValueType MinValue { get; set; }
  }
}
