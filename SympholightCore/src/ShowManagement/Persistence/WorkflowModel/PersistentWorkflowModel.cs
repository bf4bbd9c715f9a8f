/*
 * Root of a saved workflow: tabs, blocks, connections and signal flags, each written as a wrapper
 * element with Tab, Block, Connection or SignalFlag children; the Version that the updaters raise
 * comes from the base class.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    [System.Serializable]
    public sealed class PersistentWorkflowModel : PersistentModel
    {
        [XmlArray]
        [XmlArrayItem("Tab")]
        public List<PersistentWorkflowTab> Tabs;

        [XmlArray]
        [XmlArrayItem("Block")]
        public List<PersistentWorkflowBlock> Blocks;

        [XmlArray]
        [XmlArrayItem("Connection")]
        public List<PersistentWorkflowConnection> Connections;

        [XmlArray]
        [XmlArrayItem("SignalFlag")]
        public List<PersistentWorkflowSignalFlag> SignalFlags;

        public override string ModelDescription => "Workflow";

        public PersistentWorkflowModel()
        {
        }
    }
}
