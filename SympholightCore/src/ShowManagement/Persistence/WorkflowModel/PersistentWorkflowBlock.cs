/*
 * Holds one workflow block for XML: scalar fields become attributes of the block element, and the
 * three lists become wrapper elements whose children are named Property, Port and
 * InterchangeableInput. Code that works through IPersistentWorkflowBlock reaches the same public
 * fields via explicit interface members, so both views read and write one shared state. The copy
 * constructor builds new lists and copies each element through that element's own copy
 * constructor, so adding or removing entries on the copy leaves the source lists unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    [System.Serializable]
    public sealed class PersistentWorkflowBlock : IPersistentWorkflowBlock
    {
        [XmlAttribute]
        public System.Guid Id;

        [XmlAttribute]
        public string Type;

        [XmlAttribute]
        public string DisplayName;

        [XmlAttribute]
        public double PosX;

        [XmlAttribute]
        public double PosY;

        [XmlAttribute]
        public System.Guid TabView;

        [XmlAttribute]
        public string TargetId;

        [XmlAttribute]
        public WorkflowScheduleModes ScheduleMode;

        [XmlAttribute]
        public System.Guid ScheduleInstance;

        [XmlAttribute]
        public System.Guid TemplateId;

        [XmlAttribute]
        public string TemplateVersion;

        /// <summary>
        /// The copy constructor keeps a null list null instead of making it empty, so code reading
        /// this list has to allow for null.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Property")]
        public List<PersistentWorkflowProperty> Properties;

        [XmlArray]
        [XmlArrayItem("Port")]
        public List<PersistentWorkflowPort> Ports;

        [XmlArray]
        [XmlArrayItem("InterchangeableInput")]
        public List<PersistentWorkflowInterchangeableInput> InterchangeableInputs;

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to create instances while reading; it
        /// leaves every list null.
        /// </summary>
        public PersistentWorkflowBlock()
        {
        }

        /// <summary>
        /// Copies each scalar field by value and rebuilds each non-null list at the source's size;
        /// other must not be null, since its fields are read without a check.
        /// </summary>
        public PersistentWorkflowBlock(PersistentWorkflowBlock other)
        {
            Id = other.Id;
            Type = other.Type;
            DisplayName = other.DisplayName;
            PosX = other.PosX;
            PosY = other.PosY;
            TabView = other.TabView;
            TargetId = other.TargetId;

            TemplateId = other.TemplateId;
            TemplateVersion = other.TemplateVersion;

            ScheduleMode = other.ScheduleMode;
            ScheduleInstance = other.ScheduleInstance;

            // A null source list stays null on the copy; the same holds for Ports and
            // InterchangeableInputs below.
            if (other.Properties != null)
            {
                Properties = new List<PersistentWorkflowProperty>(other.Properties.Count);

                for (var index = 0; index < other.Properties.Count; index++)
                {
                    Properties.Add(new PersistentWorkflowProperty(other.Properties[index]));
                }
            }

            if (other.Ports != null)
            {
                Ports = new List<PersistentWorkflowPort>(other.Ports.Count);

                for (var index = 0; index < other.Ports.Count; index++)
                {
                    Ports.Add(new PersistentWorkflowPort(other.Ports[index]));
                }
            }

            if (other.InterchangeableInputs != null)
            {
                InterchangeableInputs = new List<PersistentWorkflowInterchangeableInput>(other.InterchangeableInputs.Count);

                for (var index = 0; index < other.InterchangeableInputs.Count; index++)
                {
                    InterchangeableInputs.Add(new PersistentWorkflowInterchangeableInput(other.InterchangeableInputs[index]));
                }
            }
        }

        #region IPersistentWorkflowBlock Members

        /// <summary>
        /// Each explicit interface member forwards straight to the public field of the same name,
        /// so interface callers and the serializer see identical values.
        /// </summary>
        System.Guid IPersistentWorkflowBlock.Id
        {
            get => Id;

            set => Id = value;
        }

        string IPersistentWorkflowBlock.TemplateVersion
        {
            get => TemplateVersion;

            set => TemplateVersion = value;
        }

        string IPersistentWorkflowBlock.Type
        {
            get => Type;

            set => Type = value;
        }

        string IPersistentWorkflowBlock.DisplayName
        {
            get => DisplayName;

            set => DisplayName = value;
        }

        double IPersistentWorkflowBlock.PosX
        {
            get => PosX;

            set => PosX = value;
        }

        double IPersistentWorkflowBlock.PosY
        {
            get => PosY;

            set => PosY = value;
        }

        System.Guid IPersistentWorkflowBlock.TabView
        {
            get => TabView;

            set => TabView = value;
        }

        System.Guid IPersistentWorkflowBlock.TemplateId
        {
            get => TemplateId;

            set => TemplateId = value;
        }

        string IPersistentWorkflowBlock.TargetId
        {
            get => TargetId;

            set => TargetId = value;
        }

        WorkflowScheduleModes IPersistentWorkflowBlock.ScheduleMode
        {
            get => ScheduleMode;

            set => ScheduleMode = value;
        }

        System.Guid IPersistentWorkflowBlock.ScheduleInstance
        {
            get => ScheduleInstance;

            set => ScheduleInstance = value;
        }

        /// <summary>
        /// The getter builds a new list on every call, so adding to or removing from the returned
        /// list does not change the block; assign the property to store a change. The setter keeps
        /// only elements that are PersistentWorkflowProperty and drops any other
        /// IPersistentWorkflowProperty implementation.
        /// </summary>
        List<IPersistentWorkflowProperty> IPersistentWorkflowBlock.Properties
        {
            get => Properties.Cast<IPersistentWorkflowProperty>().ToList();

            set => Properties = value.OfType<PersistentWorkflowProperty>().ToList();
        }

        /// <summary>
        /// Same copy-on-read and filter-on-write behaviour as Properties, applied to ports.
        /// </summary>
        List<IPersistentWorkflowPort> IPersistentWorkflowBlock.Ports
        {
            get => Ports.Cast<IPersistentWorkflowPort>().ToList();

            set => Ports = value.OfType<PersistentWorkflowPort>().ToList();
        }

        /// <summary>
        /// Same copy-on-read and filter-on-write behaviour, applied to interchangeable inputs.
        /// </summary>
        List<IPersistentWorkflowInterchangeableInput> IPersistentWorkflowBlock.InterchangeableInputs
        {
            get => InterchangeableInputs.Cast<IPersistentWorkflowInterchangeableInput>().ToList();

            set => InterchangeableInputs = value.OfType<PersistentWorkflowInterchangeableInput>().ToList();
        }

        #endregion IPersistentWorkflowBlock Members
    }
}
