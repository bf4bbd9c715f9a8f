using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    /// <summary>
    /// A tab of the workflow editor as stored in a project; blocks name their tab by its id.
    /// </summary>
    [System.Serializable]
    public sealed class PersistentWorkflowTab
    {
        [XmlAttribute]
        public Guid Id;

        [XmlAttribute]
        public string Name;
    }
}
