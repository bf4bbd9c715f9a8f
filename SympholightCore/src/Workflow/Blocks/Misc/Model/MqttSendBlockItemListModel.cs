using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Torverex.Base.Utils;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// The values the MQTT send block publishes, one input port each; stored as Base64 of its
    /// UTF-8 XML form.
    /// </summary>
    [Serializable]
    public class MqttSendBlockItemListModel : List<MqttSendBlockItemModel>, ISerializableData
    {
        public MqttSendBlockItemListModel()
        {
        }

        /// <summary>
        /// Loads the list from its serialized form; <c>null</c> or empty gives an empty list.
        /// </summary>
        public MqttSendBlockItemListModel(string serializedData)
        {
            if (!string.IsNullOrEmpty(serializedData))
            {
                AddRange(MqttBlockItemListSerializer.Deserialize<MqttSendBlockItemListModel>(serializedData));
            }
        }

        public string Serialize()
        {
            return MqttBlockItemListSerializer.Serialize(this);
        }

        public override string ToString()
        {
            return nameof(MqttSendBlockItemListModel);
        }
    }

    /// <summary>
    /// Writes and reads the item lists of the MQTT blocks as Base64 of their UTF-8 XML form.
    /// </summary>
    internal static class MqttBlockItemListSerializer
    {
        public static string Serialize<TList>(TList list)
        {
            StringWriter stringWriter = new StringWriter();
            new XmlSerializer(typeof(TList)).Serialize(stringWriter, list);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(stringWriter.ToString()));
        }

        public static TList Deserialize<TList>(string xmlBase64)
        {
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(xmlBase64));
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { CheckCharacters = false }))
            {
                return (TList)new XmlSerializer(typeof(TList)).Deserialize(reader);
            }
        }
    }
}
