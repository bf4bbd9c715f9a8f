using System.Collections.Generic;
using System.Xml.Serialization;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// One property of a workflow block as stored in a project: a single value, or lists of keys,
    /// values and value types (parallel lists).
    /// </summary>
    [System.Serializable]
    public sealed class PersistentWorkflowProperty : IPersistentWorkflowProperty
    {
        [XmlAttribute]
        public string Identifier;

        [XmlAttribute]
        public string DisplayName;

        [XmlAttribute]
        public string Value;

        [XmlAttribute]
        public string ValueType;

        [XmlArray]
        [XmlArrayItem("Key")]
        public List<string> Keys;

        [XmlArray]
        [XmlArrayItem("Value")]
        public List<string> Values;

        [XmlArray]
        [XmlArrayItem("ValueType")]
        public List<string> ValueTypes;

        public PersistentWorkflowProperty()
        {
        }

        public PersistentWorkflowProperty(PersistentWorkflowProperty other)
        {
            Identifier = other.Identifier;
            DisplayName = other.DisplayName;
            Value = other.Value;
            ValueType = other.ValueType;
            // A null list on the source stays null on the copy.
            Keys = other.Keys != null ? new List<string>(other.Keys) : null;
            Values = other.Values != null ? new List<string>(other.Values) : null;
            ValueTypes = other.ValueTypes != null ? new List<string>(other.ValueTypes) : null;
        }

        #region IPersistentWorkflowProperty Members

        string IPersistentWorkflowProperty.Identifier
        {
            get => Identifier;

            set => Identifier = value;
        }

        string IPersistentWorkflowProperty.DisplayName
        {
            get => DisplayName;

            set => DisplayName = value;
        }

        string IPersistentWorkflowProperty.Value
        {
            get => Value;

            set => Value = value;
        }

        string IPersistentWorkflowProperty.ValueType
        {
            get => ValueType;

            set => ValueType = value;
        }

        List<string> IPersistentWorkflowProperty.Keys
        {
            get => Keys;

            set => Keys = value;
        }

        List<string> IPersistentWorkflowProperty.Values
        {
            get => Values;

            set => Values = value;
        }

        List<string> IPersistentWorkflowProperty.ValueTypes
        {
            get => ValueTypes;

            set => ValueTypes = value;
        }

        #endregion IPersistentWorkflowProperty Members
    }
}
