/*
 * Holds one name/value pair of strings written as Name and Value attributes. The explicit
 * IPersistentWorkflowModelAttribute members forward to the same fields, and the copy constructor
 * copies both strings; since strings are immutable, the copy shares no changeable state with the
 * source.
 */
using System.Xml.Serialization;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    [System.Serializable]
    public sealed class PersistentWorkflowModelAttribute : IPersistentWorkflowModelAttribute
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Value;

        public PersistentWorkflowModelAttribute()
        {
        }

        public PersistentWorkflowModelAttribute(PersistentWorkflowModelAttribute other)
        {
            Name = other.Name;
            Value = other.Value;
        }

        #region IPersistentWorkflowModelAttribute Members

        string IPersistentWorkflowModelAttribute.Name
        {
            get => Name;

            set => Name = value;
        }

        string IPersistentWorkflowModelAttribute.Value
        {
            get => Value;

            set => Value = value;
        }

        #endregion IPersistentWorkflowModelAttribute Members
    }
}
