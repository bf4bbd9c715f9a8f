using System;
using System.Xml.Serialization;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// A signal flag of the workflow as stored in a project.
    /// </summary>
    [System.Serializable]
    public sealed class PersistentWorkflowSignalFlag : IPersistentWorkflowSignalFlag
    {
        [XmlAttribute]
        public Guid Id;

        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Color;

        public PersistentWorkflowSignalFlag()
        {
        }

        public PersistentWorkflowSignalFlag(PersistentWorkflowSignalFlag other)
        {
            Id = other.Id;
            Name = other.Name;
            Color = other.Color;
        }

        #region IPersistentWorkflowSignalFlag Members

        Guid IPersistentWorkflowSignalFlag.Id
        {
            get => Id;

            set => Id = value;
        }

        string IPersistentWorkflowSignalFlag.Name
        {
            get => Name;

            set => Name = value;
        }

        string IPersistentWorkflowSignalFlag.Color
        {
            get => Color;

            set => Color = value;
        }

        #endregion IPersistentWorkflowSignalFlag Members
    }
}
