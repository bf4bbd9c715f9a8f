using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torverex.Base.Utils;
using Sympholight.Workflow.ViewModel;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Item in the MQTT receive list: the topic whose messages set the output port of the
    /// identifier, parsed as the value type.
    /// </summary>
    [Serializable]
    public class MqttReceiveBlockItemModel
    {
        public MqttReceiveBlockItemModel()
        {
        }

        public MqttReceiveBlockItemModel(string identifier, MqttValueType valueType, string topic)
        {
            Identifier = identifier;
            ValueType = valueType;
            Topic = topic;
        }

        [XmlAttribute("ValueType")]
        public MqttValueType ValueType { get; set; }

        [XmlAttribute("Topic")]
        public string Topic { get; set; }

        [XmlAttribute("Identifier")]
        public string Identifier { get; set; }
    }

    /// <summary>
    /// The topics the MQTT receive block subscribes to, one output port each; stored as Base64
    /// of its UTF-8 XML form.
    /// </summary>
    [Serializable]
    public class MqttReceiveBlockItemListModel : List<MqttReceiveBlockItemModel>, ISerializableData
    {
        public MqttReceiveBlockItemListModel()
        {
        }

        /// <summary>
        /// Loads the list from its serialized form; <c>null</c> or empty gives an empty list.
        /// </summary>
        public MqttReceiveBlockItemListModel(string serializedData)
        {
            if (!string.IsNullOrEmpty(serializedData))
            {
                AddRange(MqttBlockItemListSerializer.Deserialize<MqttReceiveBlockItemListModel>(serializedData));
            }
        }

        public string Serialize()
        {
            return MqttBlockItemListSerializer.Serialize(this);
        }

        public override string ToString()
        {
            return nameof(MqttReceiveBlockItemListModel);
        }
    }
}
