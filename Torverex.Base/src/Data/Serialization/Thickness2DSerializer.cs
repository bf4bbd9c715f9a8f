using Torverex.Contracts.Internal;
using Torverex.Scripting.Compatibility;
using System;
using System.Globalization;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="Thickness2D"/> class.
  /// </summary>
  public sealed class Thickness2DSerializer : IValueTypeSerializer<Thickness2D>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="Thickness2DSerializer" /> class.
    /// </summary>
    private Thickness2DSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly Thickness2DSerializer Instance = new Thickness2DSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(Thickness2D value)
    {
      // Invariant culture keeps the decimal point a dot, so the semicolon separator never collides
      // with a comma decimal; for example 1.5;0;2;0 reads back the same on any locale.
      return value.Left.ToString(CultureInfo.InvariantCulture) + ";" + value.Top.ToString(CultureInfo.InvariantCulture) + ";" +
             value.Right.ToString(CultureInfo.InvariantCulture) + ";" + value.Bottom.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, Thickness2D fallbackValue, out Thickness2D value)
    {
      // The fallback is set before any check so a false return still yields a usable value.
      value = fallbackValue;
      if (String.IsNullOrEmpty(textValue))
      {
        // Empty text counts as success only when a value is optional.
        return !requiresValue;
      }

      // Exactly four fields in left, top, right, bottom order; a stray or missing semicolon fails
      // the parse.
      string[] split = textValue.Split(';');
      if (split.Length != 4)
      {
        return false;
      }

      double left = 0;
      double top = 0;
      double right = 0;
      double bottom = 0;
      // AllowThousands uses the invariant comma, which cannot appear unsplit here but is still
      // accepted within a field.
      const NumberStyles Style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                                 NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
      // Short-circuit stops at the first bad field; the value is only built once all four parse.
      bool isParsed = Double.TryParse(split[0], Style, CultureInfo.InvariantCulture, out left) &&
                      Double.TryParse(split[1], Style, CultureInfo.InvariantCulture, out top) &&
                      Double.TryParse(split[2], Style, CultureInfo.InvariantCulture, out right) &&
                      Double.TryParse(split[3], Style, CultureInfo.InvariantCulture, out bottom);

      if (isParsed)
      {
        value = new Thickness2D(left, top, right, bottom);
      }

      return isParsed;
    }
    #endregion
  }
}
