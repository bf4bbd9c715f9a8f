using Autofac;
using Torverex.Contracts.Internal;
using Torverex.VideoInput.Contracts.SourcesManagement;
using Torverex.VideoInput.Contracts.Providers;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;



namespace Torverex.Base.Data.Serialization
{
  /// <summary>
  /// Represents the serializer for the <see cref="Torverex.VideoInput.Contracts.SourcesManagement.IVideoSourceDescriptor"/> class.
  /// </summary>
  public sealed class VideoSourceDescriptorSerializer : IValueTypeSerializer<IVideoSourceDescriptor>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="VideoSourceDescriptorSerializer" /> class.
    /// </summary>
    private VideoSourceDescriptorSerializer()
    {
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static VideoSourceDescriptorSerializer Instance = new VideoSourceDescriptorSerializer();
    #endregion

    #region // Methods
    /// <summary>
    /// Gets the text representation of the specified value.
    /// </summary>
    /// <param name="value">The value to represent as text.</param>
    /// <returns>
    /// Text representation of the specified value.
    /// </returns>
    public string GetTextValue(IVideoSourceDescriptor value)
    {
      // Name and identifier are written as two consecutive string records and must be read back in
      // the same order.
      BinaryFormatter binaryFormatter = new BinaryFormatter();
      using (MemoryStream memoryStream = new MemoryStream())
      {
        // Null name or identifier is stored as empty text, so a null descriptor still produces
        // non-empty Base64.
        binaryFormatter.Serialize(memoryStream, (value == null ? null : value.Name) ?? String.Empty);
        binaryFormatter.Serialize(memoryStream, (value == null ? null : value.Identifier) ?? String.Empty);
        // Base64 keeps the binary stream safe to store as plain text.
        return Convert.ToBase64String(memoryStream.ToArray());
      }
    }

    /// <summary>
    /// Gets the value from the given text value.
    /// </summary>
    /// <param name="textValue">The text value to get the value from.</param>
    /// <param name="requiresValue">if set to <c>true</c> [requires value].</param>
    /// <param name="fallbackValue">The fallback value to use if the text value does not represent an object.</param>
    /// <param name="value">The value represented by the given text value.</param>
    /// <returns><c>true</c> if the specified text value represents an object value; <c>false</c>, otherwise.</returns>
    public bool ParseTextValue(string textValue, bool requiresValue, IVideoSourceDescriptor fallbackValue, out IVideoSourceDescriptor value)
    {
      // The fallback survives any failed or empty parse.
      value = fallbackValue;
      if (String.IsNullOrEmpty(textValue))
      {
        // Empty text is valid only when no value is required.
        return !requiresValue;
      }

      try
      {
        byte[] array = Convert.FromBase64String(textValue);
        using (MemoryStream memoryStream = new MemoryStream(array, false))
        {
          BinaryFormatter binaryFormatter = new BinaryFormatter();
          // The binder rejects any type other than string, so unexpected payload types throw
          // before being created.
          binaryFormatter.Binder = new StringOnlyBinder();
          // Reads must follow the write order: name first, then identifier.
          string name = (string)binaryFormatter.Deserialize(memoryStream);
          string identifier = (string)binaryFormatter.Deserialize(memoryStream);
          IVideoSourceDescriptorProvider videoSourceDescriptorProvider = IoC.MainLifetimeScope.Resolve<IVideoSourceDescriptorProvider>();
          value = videoSourceDescriptorProvider.Create(name, identifier);
        }
      }
      catch (Exception)
      {
        return false;
      }

      // A provider returning null counts as failure even though value was already overwritten.
      return value != null;
    }
    #endregion


    #region // Nested types
    /// <summary>
    /// Restricts deserialization to plain strings.
    /// </summary>
    private sealed class StringOnlyBinder : SerializationBinder
    {
      /// <summary>
      /// Resolves the type to deserialize; only strings are allowed.
      /// </summary>
      /// <param name="assemblyName">The assembly name.</param>
      /// <param name="typeName">The type name.</param>
      /// <returns>The resolved type.</returns>
      public override Type BindToType(string assemblyName, string typeName)
      {
        // Only the full name of System.String is matched; the assembly name is not checked.
        if (typeName == typeof(string).FullName)
        {
          return typeof(string);
        }

        throw new SerializationException("Unexpected type in serialized data.");
      }
    }
    #endregion
  }
}
