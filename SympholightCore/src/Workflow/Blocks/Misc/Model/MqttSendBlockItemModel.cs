/*
 * Holds one entry of an MQTT send list: a value type, a variable identifier, a topic and a retain
 * flag, each read and written as an XML attribute. Every property setter ignores an unchanged
 * value and raises PropertyChanged otherwise, so bound views see each real edit once.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Torverex.Dali.Annotations;
using Sympholight.Workflow.ViewModel;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Item in MQTT Send List object
    /// </summary>
    [Serializable]
    public class MqttSendBlockItemModel: INotifyPropertyChanged
    {
        private MqttValueType _valueType;
        private string _identifier;
        private string _topic;
        private bool _isRetain;

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged is raised while the item is
        /// being built.
        /// </summary>
        public MqttSendBlockItemModel(string identifier, MqttValueType valueType, string topic, bool isRetain)
        {
            _valueType = valueType;
            _identifier = identifier;
            _topic = topic;
            _isRetain = isRetain;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; it then fills the properties
        /// through their setters, leaving the strings null until set.
        /// </summary>
        public MqttSendBlockItemModel()
        {
            
        }

        /// <summary>
        /// Data type
        /// </summary>
        [XmlAttribute("ValueType")]
        public MqttValueType ValueType
        {
            get => _valueType;
            set
            {
                // Returning early on an equal value avoids a notification when nothing changed.
                if (_valueType == value)
                    return;
                _valueType = value;
                OnPropertyChanged(nameof(ValueType));
            }
        }

        /// <summary>
        /// Topic
        /// </summary>
        [XmlAttribute("Topic")]
        public string Topic
        {
            get => _topic;
            set
            {
                // The string == operator compares content, so setting an equal topic string raises
                // nothing.
                if (_topic == value)
                    return;
                _topic = value;
                OnPropertyChanged(nameof(Topic));
            }

        }

        /// <summary>
        /// Identifier of the variable
        /// </summary>
        [XmlAttribute("Identifier")]
        public string Identifier
        {
            get => _identifier;
            set
            {
                if (_identifier == value)
                    return;
                _identifier = value;
                OnPropertyChanged(nameof(Identifier));
            }
        }

        /// <summary>
        /// Define if the message is a retain message or not.
        /// </summary>
        [XmlAttribute("IsRetain")]
        public bool IsRetain
        {
            get => _isRetain;
            set
            {
                if (_isRetain == value)
                    return;
                _isRetain = value;
                OnPropertyChanged(nameof(IsRetain));
            }
        }

        /// <summary>
        /// Stays null until a handler subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising the event when no handler is attached;
            // setters pass the name explicitly instead of relying on CallerMemberName.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
