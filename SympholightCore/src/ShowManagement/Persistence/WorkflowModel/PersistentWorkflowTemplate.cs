using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// Saved form of a user defined workflow template: the template block first, the blocks on its
    /// tab, the connections among them and the signal flags, written by XmlSerializer.
    /// </summary>
    [System.Serializable]
    public sealed class PersistentWorkflowTemplate : IPersistentWorkflowTemplate
    {
        [XmlAttribute]
        public Guid TabId;

        [XmlAttribute]
        public Guid TemplateId;

        [XmlAttribute]
        public Guid TemplateBlockId;

        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Category;

        [XmlAttribute]
        public int PersistentWorkflowTemplateVersion;

        [XmlAttribute]
        public int TargetWorkflowModelVersion;

        [XmlAttribute]
        public int Version;

        [XmlArray]
        [XmlArrayItem("Block")]
        public List<PersistentWorkflowBlock> Blocks;

        [XmlArray]
        [XmlArrayItem("Connection")]
        public List<PersistentWorkflowConnection> Connections;

        [XmlArray]
        [XmlArrayItem("SignalFlag")]
        public List<PersistentWorkflowSignalFlag> SignalFlags;

        public PersistentWorkflowTemplate()
        {
        }

        public PersistentWorkflowTemplate(PersistentWorkflowTemplate other)
        {
            TabId = other.TabId;
            TemplateId = other.TemplateId;
            TemplateBlockId = other.TemplateBlockId;
            Name = other.Name;
            Category = other.Category;
            PersistentWorkflowTemplateVersion = other.PersistentWorkflowTemplateVersion;
            TargetWorkflowModelVersion = other.TargetWorkflowModelVersion;
            Version = other.Version;
            HasUnsavedUpdaterChanges = other.HasUnsavedUpdaterChanges;
            Blocks = other.Blocks?.Select(b => new PersistentWorkflowBlock(b)).ToList();
            Connections = other.Connections?.Select(c => new PersistentWorkflowConnection(c)).ToList();
            SignalFlags = other.SignalFlags?.Select(s => new PersistentWorkflowSignalFlag(s)).ToList();
        }

        [XmlIgnore]
        public bool HasUnsavedUpdaterChanges { get; set; }

        /// <summary>
        /// A template always stands for the template block type.
        /// </summary>
        [XmlIgnore]
        public IBlockType Type => TemplateBlock.Type;

        Guid IPersistentWorkflowTemplate.TabId { get => TabId; set => TabId = value; }

        Guid IPersistentWorkflowTemplate.TemplateId { get => TemplateId; set => TemplateId = value; }

        Guid IPersistentWorkflowTemplate.TemplateBlockId { get => TemplateBlockId; set => TemplateBlockId = value; }

        string IPersistentWorkflowTemplate.Name { get => Name; set => Name = value; }

        string IPersistentWorkflowTemplate.Category { get => Category; set => Category = value; }

        int IPersistentWorkflowTemplate.PersistentWorkflowTemplateVersion
        {
            get => PersistentWorkflowTemplateVersion;
            set => PersistentWorkflowTemplateVersion = value;
        }

        int IPersistentWorkflowTemplate.TargetWorkflowModelVersion
        {
            get => TargetWorkflowModelVersion;
            set => TargetWorkflowModelVersion = value;
        }

        int IPersistentWorkflowTemplate.Version { get => Version; set => Version = value; }

        List<PersistentWorkflowBlock> IPersistentWorkflowTemplate.Blocks { get => Blocks; set => Blocks = value; }

        List<PersistentWorkflowConnection> IPersistentWorkflowTemplate.Connections { get => Connections; set => Connections = value; }

        List<PersistentWorkflowSignalFlag> IPersistentWorkflowTemplate.SignalFlags { get => SignalFlags; set => SignalFlags = value; }

        public IPersistentWorkflowTemplate GetDeepCopy()
        {
            return new PersistentWorkflowTemplate(this);
        }
    }
}
