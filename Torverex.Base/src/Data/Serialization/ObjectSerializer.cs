using System;
using System.Globalization;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for values of type <see cref="object"/>: a value is written as its
  /// invariant text, and text is read back as a string value.
  /// </summary>
  public sealed class ObjectSerializer : IValueTypeSerializer<object>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectSerializer" /> class.
    /// </summary>
    private ObjectSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly ObjectSerializer Instance = new ObjectSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value; null for null.
    /// </returns>
    public string GetTextValue(object value)
    {
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, object fallbackValue, out object value)
    {
      value = fallbackValue;
      if (String.IsNullOrEmpty(textValue))
      {
        return !requiresValue;
      }

      // The original type is not part of the text, so the text itself is the value.
      value = textValue;
      return true;
    }
    #endregion
  }
}
