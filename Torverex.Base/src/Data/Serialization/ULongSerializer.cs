using Torverex.Contracts.Internal;
using System;
using System.Globalization;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="System.UInt64"/> class.
  /// </summary>
  public sealed class ULongSerializer : IValueTypeSerializer<System.UInt64>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="ULongSerializer" /> class.
    /// </summary>
    private ULongSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly ULongSerializer Instance = new ULongSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(System.UInt64 value)
    {
      // Invariant culture keeps the text independent of the current locale.
      return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, System.UInt64 fallbackValue, out System.UInt64 value)
    {
      // The fallback survives any failed or empty parse.
      value = fallbackValue;
      if (String.IsNullOrEmpty(textValue))
      {
        // Empty text is valid only when no value is required.
        return !requiresValue;
      }

      System.UInt64 newValue;
      // Values above UInt64.MaxValue or below zero fail instead of overflowing.
      bool isParsed = System.UInt64.TryParse(textValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out newValue);
      if (isParsed)
      {
        value = newValue;
        return true;
      }

      return false;
    }
    #endregion
  }
}
