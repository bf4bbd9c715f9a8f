using System;
using System.Globalization;
using Torverex.Contracts.Internal;
using Torverex.Scripting.Compatibility;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="Vector2D"/> class.
  /// </summary>
  public sealed class Vector2DSerializer : IValueTypeSerializer<Vector2D>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="Vector2DSerializer" /> class.
    /// </summary>
    private Vector2DSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly Vector2DSerializer Instance = new Vector2DSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(Vector2D value)
    {
      // Written as X;Y with invariant culture, for example 3.25;-1, matching the parser below.
      return value.X.ToString(CultureInfo.InvariantCulture) + ";" + value.Y.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, Vector2D fallbackValue, out Vector2D value)
    {
      // The fallback survives any failed or empty parse.
      value = fallbackValue;
      if (String.IsNullOrEmpty(textValue))
      {
        // Empty text is valid only when no value is required.
        return !requiresValue;
      }

      // Exactly two fields; three or more parts fail rather than being ignored.
      string[] split = textValue.Split(';');
      if (split.Length != 2)
      {
        return false;
      }

      double x = 0;
      double y = 0;
      const NumberStyles Style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                                 NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
      // Both coordinates must parse before the vector is replaced.
      bool isParsed = Double.TryParse(split[0], Style, CultureInfo.InvariantCulture, out x) &&
                      Double.TryParse(split[1], Style, CultureInfo.InvariantCulture, out y);
      if (isParsed)
      {
        value = new Vector2D(x, y);
      }

      return isParsed;
    }
    #endregion
  }
}
