using Torverex.Contracts.Internal;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="string"/> class.
  /// </summary>
  public sealed class StringSerializer : IValueTypeSerializer<string>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="StringSerializer" /> class.
    /// </summary>
    private StringSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly StringSerializer Instance = new StringSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(string value)
    {
      // Identity mapping keeps the round trip exact, including null.
      return value;
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, string fallbackValue, out string value)
    {
      // Text passes through unchanged, so null and empty stay as they are and the fallback is
      // never used.
      value = textValue;
      // Parsing a string cannot fail; requiresValue is ignored.
      return true;
    }
    #endregion
  }
}
