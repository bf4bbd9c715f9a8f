namespace SympholightCore.Workflow.Model.TemplateTargetUpdater
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using SympholightCore.ShowManagement.Persistence.Workflow;
    using SympholightCore.Workflow.Persistence;

    /// <summary>
    /// Brings a workflow template that targets workflow model version 12 up to version 13, with the
    /// same block, port and property mapping as the workflow model step
    /// (<see cref="PersistentWorkflowContentUpdater12To13"/>).
    /// </summary>
    public sealed class WorkflowTemplateTargetUpdater12To13 : IPersistentWorkflowTemplateUpdater
    {
        /// <summary>
        /// The template format version that this updater reads and keeps.
        /// </summary>
        private const int WorkflowTemplateVersion = 0;

        public ReadOnlyCollection<int> GetSupportedWorkflowModelVersions()
        {
            return new List<int> { 12 }.AsReadOnly();
        }

        public ReadOnlyCollection<int> GetSupportedWorkflowTemplateVersions()
        {
            return new List<int> { WorkflowTemplateVersion }.AsReadOnly();
        }

        public bool UpdateTemplate(ref IPersistentWorkflowTemplate previousTemplate)
        {
            var template = previousTemplate;
            if (template == null || template.TargetWorkflowModelVersion != 12)
                return false;

            // The lists are passed by ref, so the content updater may replace them.
            var blocks = template.Blocks;
            var connections = template.Connections;
            var signalFlags = template.SignalFlags;
            IPersistentWorkflowContentUpdater contentUpdater = new PersistentWorkflowContentUpdater12To13();
            contentUpdater.UpdateContent(ref blocks, ref connections, ref signalFlags);
            template.Blocks = blocks;
            template.Connections = connections;
            template.SignalFlags = signalFlags;
            template.TargetWorkflowModelVersion = 13;
            return true;
        }
    }
}
