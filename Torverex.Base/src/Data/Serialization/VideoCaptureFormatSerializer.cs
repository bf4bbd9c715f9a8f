using Autofac;
using Torverex.Contracts.Internal;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Enums;
using Torverex.VideoInput.Contracts.Providers;
using System;
using System.Globalization;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="Torverex.VideoInput.Contracts.IVideoCaptureFormat"/> class.
  /// </summary>
  public sealed class VideoCaptureFormatSerializer : IValueTypeSerializer<IVideoCaptureFormat>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="VideoCaptureFormatSerializer" /> class.
    /// </summary>
    private VideoCaptureFormatSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static readonly VideoCaptureFormatSerializer Instance = new VideoCaptureFormatSerializer();
    #endregion


    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(IVideoCaptureFormat value)
    {
      // A null format becomes empty text, which parses back to the fallback when a value is
      // optional.
      string captureFormat = String.Empty;
      if (value != null)
      {
        // Format is width;height;frameRate;pixelFormat, for example 1920;1080;29.97;Name, with the
        // enum written by its name.
        captureFormat = value.FrameSize.Width.ToString(CultureInfo.InvariantCulture) + ";" + value.FrameSize.Height.ToString(CultureInfo.InvariantCulture) + ";" + value.FrameRate.ToString(CultureInfo.InvariantCulture) + ";" + value.PixelFormat.ToString();
      }

      return captureFormat;
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, IVideoCaptureFormat fallbackValue, out IVideoCaptureFormat value)
    {
      // The fallback survives any failed or empty parse.
      value = fallbackValue;
      if (String.IsNullOrEmpty(textValue))
      {
        // Empty text is valid only when no value is required.
        return !requiresValue;
      }

      string[] split = textValue.Split(';');
      if (split.Length != 4)
      {
        return false;
      }

      // Unlike the other parsers, every field is tried with non-short-circuit &=, but a single
      // failure still leaves the fallback in place.
      bool isParsed = true;
      const NumberStyles Style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
      uint width;
      isParsed &= UInt32.TryParse(split[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out width);

      uint height;
      isParsed &= UInt32.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out height);

      float frameRate;
      isParsed &= Single.TryParse(split[2], Style, CultureInfo.InvariantCulture, out frameRate);

      VideoPixelFormat pixelFormat;
      // The enum name is matched case-insensitively; a numeric string is also accepted by
      // Enum.TryParse.
      isParsed &= Enum.TryParse(split[3], true, out pixelFormat);

      if (isParsed)
      {
        // The concrete format type comes from the container, so this fails only after all fields
        // parse and needs the provider registered.
        IVideoCaptureFormatProvider videoCaptureFormatProvider = IoC.MainLifetimeScope.Resolve<IVideoCaptureFormatProvider>();
        value = videoCaptureFormatProvider.Create(width, height, frameRate, pixelFormat);
      }

      return isParsed;
    }
    #endregion
  }
}
