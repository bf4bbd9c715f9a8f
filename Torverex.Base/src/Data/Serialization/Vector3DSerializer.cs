using System;
using System.Globalization;
using Torverex.Contracts.Internal;
using Torverex.Scripting.Compatibility;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="Vector3D"/> class.
  /// </summary>
  public sealed class Vector3DSerializer : IValueTypeSerializer<Vector3D>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="Vector3DSerializer" /> class.
    /// </summary>
    private Vector3DSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly Vector3DSerializer Instance = new Vector3DSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(Vector3D value)
    {
      // Written as X;Y;Z with invariant culture, for example 1;2.5;-3, matching the parser below.
      return value.X.ToString(CultureInfo.InvariantCulture) + ";" + value.Y.ToString(CultureInfo.InvariantCulture) + ";" + value.Z.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, Vector3D fallbackValue, out Vector3D value)
    {
      // The fallback survives any failed or empty parse.
      value = fallbackValue;
      if (String.IsNullOrEmpty(textValue))
      {
        // Empty text is valid only when no value is required.
        return !requiresValue;
      }

      // Exactly three fields, in X, Y, Z order.
      string[] split = textValue.Split(';');
      if (split.Length != 3)
      {
        return false;
      }

      double x = 0;
      double y = 0;
      double z = 0;
      const NumberStyles Style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                                 NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
      // All three coordinates must parse before the vector is replaced.
      bool isParsed = Double.TryParse(split[0], Style, CultureInfo.InvariantCulture, out x) &&
                      Double.TryParse(split[1], Style, CultureInfo.InvariantCulture, out y) &&
                      Double.TryParse(split[2], Style, CultureInfo.InvariantCulture, out z);
      if (isParsed)
      {
        value = new Vector3D(x, y, z);
      }

      return isParsed;
    }
    #endregion
  }
}
