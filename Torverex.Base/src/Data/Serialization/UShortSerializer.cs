using Torverex.Contracts.Internal;
using System;
using System.Globalization;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="UInt16"/> class.
  /// </summary>
  public sealed class UShortSerializer : IValueTypeSerializer<System.UInt16>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="UShortSerializer" /> class.
    /// </summary>
    private UShortSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly UShortSerializer Instance = new UShortSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(System.UInt16 value)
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
    public bool ParseTextValue(string textValue, bool requiresValue, System.UInt16 fallbackValue, out System.UInt16 value)
    {
      // The fallback survives any failed or empty parse.
      value = fallbackValue;
      if (String.IsNullOrEmpty(textValue))
      {
        // Empty text is valid only when no value is required.
        return !requiresValue;
      }

      System.UInt16 newValue;
      // Anything above 65535 or below zero fails instead of being truncated.
      bool isParsed = System.UInt16.TryParse(textValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out newValue);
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
