/*
 * XML form of an effect template, holding its name, id, length, root effect, animation ids,
 * embedded persistent models and icon data. FromXml and SaveToXml convert it to and from a stream
 * with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.EffectTemplates
{
  /// <summary>
  /// Effect templates are serialized in .slet-files
  /// </summary>
  [XmlRoot(ElementName = "SympholightEffectTemplate")]
  [Serializable]
  public sealed class PersistentEffectTemplate
  {
    [XmlAttribute]
    public long Length;
    [XmlElement]
    public string IconData;
    [XmlArray]
    [XmlArrayItem("ID")]
    public List<Guid> Animations;
    [XmlArray]
    [XmlArrayItem("Model")]
    public List<PersistentModel> Models;
    [XmlAttribute]
    public string Name;
    [XmlAttribute]
    public Guid Id;
    [XmlAttribute]
    public Guid RootEffect;
    [XmlAttribute]
    public string RootEffectType;
    [XmlAttribute]
    public int Version;

    /// <summary>
    /// Any failure, including malformed XML, yields null rather than an exception, so callers must
    /// check for null.
    /// </summary>
    public static PersistentEffectTemplate FromXml(Stream xmlStream)
    {
      try
      {
        var serializer = new XmlSerializer(typeof(PersistentEffectTemplate));
        // CheckCharacters = false lets the reader accept characters that are not valid in XML
        // instead of rejecting the file.
        using (var reader = XmlReader.Create(xmlStream, new XmlReaderSettings { CheckCharacters = false }))
        {
          return (PersistentEffectTemplate)serializer.Deserialize(reader);
        }
      }
      catch (Exception)
      {
        return null;
      }
    }

    public void SaveToXml(Stream xmlStream)
    {
      // unknown attributes are not supported during serialization
      if (Models != null)
      {
        for (int i = 0; i < Models.Count; i++)
        {
          // This modifies the template's own models, so unknown content read by FromXml is lost
          // from this instance after saving.
          Models[i].UnknownAttributes = null;
          Models[i].UnknownElements = null;
        }
      }
      var serializer = new XmlSerializer(typeof(PersistentEffectTemplate));
      // Writing starts at the stream's current position; EffectTemplateManager.ExportToFile seeks
      // back to the start afterwards.
      serializer.Serialize(xmlStream, this);
    }
  }
}
