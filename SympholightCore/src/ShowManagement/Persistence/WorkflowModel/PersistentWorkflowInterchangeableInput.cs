/*
 * Stores one interchangeable input as XML: a Type attribute plus nested Property and Port
 * elements, either of which may be null. The copy constructor copies present nested objects
 * through their own copy constructors and leaves absent ones null, and the explicit interface
 * members expose the same fields.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    [System.Serializable]
    public sealed class PersistentWorkflowInterchangeableInput : IPersistentWorkflowInterchangeableInput
    {
        [XmlAttribute]
        public InterchangeableInputType Type;

        [XmlElement]
        public PersistentWorkflowProperty Property;

        [XmlElement]
        public PersistentWorkflowPort Port;

        public PersistentWorkflowInterchangeableInput()
        {
        }

        public PersistentWorkflowInterchangeableInput(PersistentWorkflowInterchangeableInput other)
        {
            Type = other.Type;
            if (other.Property != null)
            {
                Property = new PersistentWorkflowProperty(other.Property);
            }
            if (other.Port != null)
            {
                Port = new PersistentWorkflowPort(other.Port);
            }
        }

        #region IPersistentWorkflowInterchangeableInput Members

        InterchangeableInputType IPersistentWorkflowInterchangeableInput.Type
        {
            get => Type;

            set => Type = value;
        }

        /// <summary>
        /// The setters cast the interface value back to the concrete class: null is stored as null,
        /// but any other IPersistentWorkflowProperty or IPersistentWorkflowPort implementation
        /// throws InvalidCastException.
        /// </summary>
        IPersistentWorkflowProperty IPersistentWorkflowInterchangeableInput.Property
        {
            get => Property;

            set => Property = (PersistentWorkflowProperty)value;
        }

        IPersistentWorkflowPort IPersistentWorkflowInterchangeableInput.Port
        {
            get => Port;

            set => Port = (PersistentWorkflowPort)value;
        }

        #endregion IPersistentWorkflowInterchangeableInput Members
    }
}
