using System;
using Torverex.Contracts.Internal;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="StringDescriptionPair"/> class.
  /// </summary>
  public sealed class StringDescriptionPairSerializer : IValueTypeSerializer<StringDescriptionPair>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="StringDescriptionPairSerializer" /> class.
    /// </summary>
    private StringDescriptionPairSerializer()
    {
    }
    #endregion


    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly StringDescriptionPairSerializer Instance = new StringDescriptionPairSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(StringDescriptionPair value)
    {
      // A null pair maps to null text, which ParseTextValue turns back into the fallback.
      return value == null ? null : value.ToTextValue();
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, StringDescriptionPair fallbackValue, out StringDescriptionPair value)
    {
      // The fallback is assigned first so every early return leaves value defined; a failed parse
      // reports false but still hands back the fallback.
      value = fallbackValue;
      // Empty text is valid only when no value is required.
      if (String.IsNullOrEmpty(textValue))
      {
        return !requiresValue;
      }

      // A fresh instance is parsed into so a partial failure never alters the fallback object.
      StringDescriptionPair newValue = new StringDescriptionPair();
      bool isParsed = newValue.FromTextValue(textValue);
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
