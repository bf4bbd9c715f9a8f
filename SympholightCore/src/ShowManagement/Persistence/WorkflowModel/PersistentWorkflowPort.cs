using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// One port of a workflow block as stored in a project, with its attributes and the signal
    /// flags it is marked with.
    /// </summary>
    [System.Serializable]
    public sealed class PersistentWorkflowPort : IPersistentWorkflowPort
    {
        [XmlAttribute]
        public string Identifier;

        [XmlAttribute]
        public string DisplayName;

        [XmlAttribute]
        public PortDirection Direction;

        [XmlAttribute]
        public PortClass Type;

        [XmlAttribute]
        public PortMode Mode;

        [XmlAttribute]
        public string ValueType;

        [XmlArray]
        [XmlArrayItem("Attribute")]
        public List<PersistentWorkflowModelAttribute> Attributes;

        [XmlArray]
        [XmlArrayItem("SignalFlag")]
        public List<Guid> SignalFlags;

        public PersistentWorkflowPort()
        {
        }

        public PersistentWorkflowPort(PersistentWorkflowPort other)
        {
            Identifier = other.Identifier;
            DisplayName = other.DisplayName;
            Direction = other.Direction;
            Type = other.Type;
            Mode = other.Mode;
            ValueType = other.ValueType;
            // A null list on the source stays null on the copy.
            Attributes = other.Attributes?.Select(a => new PersistentWorkflowModelAttribute(a)).ToList();
            SignalFlags = other.SignalFlags != null ? new List<Guid>(other.SignalFlags) : null;
        }

        #region IPersistentWorkflowPort Members

        string IPersistentWorkflowPort.Identifier
        {
            get => Identifier;

            set => Identifier = value;
        }

        string IPersistentWorkflowPort.DisplayName
        {
            get => DisplayName;

            set => DisplayName = value;
        }

        PortDirection IPersistentWorkflowPort.Direction
        {
            get => Direction;

            set => Direction = value;
        }

        PortClass IPersistentWorkflowPort.Type
        {
            get => Type;

            set => Type = value;
        }

        PortMode IPersistentWorkflowPort.Mode
        {
            get => Mode;

            set => Mode = value;
        }

        string IPersistentWorkflowPort.ValueType
        {
            get => ValueType;

            set => ValueType = value;
        }

        /// <summary>
        /// A new list over the stored attributes; setting it stores the given attributes.
        /// </summary>
        List<IPersistentWorkflowModelAttribute> IPersistentWorkflowPort.Attributes
        {
            get => Attributes?.Cast<IPersistentWorkflowModelAttribute>().ToList();

            set => Attributes = value?.Cast<PersistentWorkflowModelAttribute>().ToList();
        }

        List<Guid> IPersistentWorkflowPort.SignalFlags
        {
            get => SignalFlags;

            set => SignalFlags = value;
        }

        #endregion IPersistentWorkflowPort Members
    }
}
