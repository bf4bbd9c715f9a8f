/*
 * Reads and writes a JSON array of action info objects, choosing the concrete type from each
 * element's ObjectType property. Read peeks at each element through a copy of the struct reader,
 * so the original stays at the element's StartObject and can then deserialize it whole. Write
 * emits each non-null item with its runtime type so subclass members are included. Only the
 * sequence type is supported; any other type throws JsonException.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torverex.Sympholight.PublicApi.Automation.Actions
{
  /// <summary>
  /// Converter pour <see cref="MainActionInfo"/>
  /// </summary>
  public class MainActionConverter : JsonConverter<ICollection<MainActionInfo>>
  {
    public override ICollection<MainActionInfo> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
      // Only checks that the current token equals the expected one; the reader is passed by value,
      // so the caller's position never moves.
      ReadJsonArrayStart(reader, JsonTokenType.StartArray);
      List<MainActionInfo> sequenceActions = new List<MainActionInfo>();

      // Moves to the first element; an empty array lands directly on EndArray, the loop is skipped
      // and an empty list is returned.
      reader.Read();

      Utf8JsonReader objectProperties = reader;

      while (objectProperties.TokenType == JsonTokenType.StartObject)
      {
        objectProperties.Read();
        ReadJsonArrayStart(objectProperties, JsonTokenType.PropertyName);

        bool objectTypeFound = false;
        // Scans tokens until a property named ObjectType is found, matching case-insensitively, so
        // "objecttype" also matches.
        do
        {
          if (objectProperties.TokenType == JsonTokenType.PropertyName)
          {
            var propertyName = objectProperties.GetString();
            if (nameof(MainActionInfo.ObjectType).Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
            {
              objectTypeFound = true;
              break;
            }
          }
        } while (objectProperties.Read());

        if (!objectTypeFound)
          throw new System.Text.Json.JsonException("Propriétés d'un objet json invalide");

        objectProperties.Read();
        ReadJsonArrayStart(objectProperties, JsonTokenType.String);

        var objectType = objectProperties.GetString();

        switch (objectType)
        {
          case SequenceActionInfo.ObjectType:
            {
              // Runs from the original reader, still at the element's StartObject, and leaves it
              // on the matching EndObject.
              var sequenceAction = (SequenceActionInfo)JsonSerializer.Deserialize(ref reader, typeof(SequenceActionInfo), options);
              sequenceActions.Add(sequenceAction);
              break;
            }
          default:
            throw new System.Text.Json.JsonException($"Le type d'objet {objectType} n'a pas d'implémentation connue");
        }

        // Steps past the element to the next StartObject or EndArray, then resets the peek copy to
        // that position.
        reader.Read();
        objectProperties = reader;
      }

      ReadJsonArrayStart(reader, JsonTokenType.EndArray);

      return sequenceActions;
    }

    public override void Write(Utf8JsonWriter writer, ICollection<MainActionInfo> items, JsonSerializerOptions options)
    {
      writer.WriteStartArray();

      foreach (MainActionInfo mainAction in items)
      {
        // Null entries are left out of the output array.
        if (mainAction != null)
        {
          var currentType = mainAction.GetType();
          switch (mainAction.ObjectType)
          {
            case SequenceActionInfo.ObjectType:
              {
                JsonSerializer.Serialize(writer, mainAction, currentType, options);
                break;
              }
            default:
              throw new System.Text.Json.JsonException("Le type d'objet " + currentType.FullName + " n'a pas d'implémentation connue");
          }
        }
      }

      writer.WriteEndArray();
    }

    internal static void ReadJsonArrayStart(Utf8JsonReader reader, JsonTokenType token)
    {
      if (reader.TokenType != token)
        throw new System.Text.Json.JsonException($"Attendu : {token} Reçut:{reader.TokenType}");
    }
  }
}
