namespace SympholightCore.Workflow.Model.TemplateTargetUpdater
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using SympholightCore.Workflow.Persistence;

    /// <summary>
    /// Brings a workflow template that targets workflow model version 10 up to version 11. The model
    /// step of this version replaces action pad navigation blocks with the help of the show's
    /// content model, which a template does not carry; nothing tells what a template needs, so it
    /// is the version step alone.
    /// </summary>
    public sealed class WorkflowTemplateTargetUpdater10To11 : IPersistentWorkflowTemplateUpdater
    {
        /// <summary>
        /// The template format version that this updater reads and keeps.
        /// </summary>
        private const int WorkflowTemplateVersion = 0;

        public ReadOnlyCollection<int> GetSupportedWorkflowModelVersions()
        {
            return new List<int> { 10 }.AsReadOnly();
        }

        public ReadOnlyCollection<int> GetSupportedWorkflowTemplateVersions()
        {
            return new List<int> { WorkflowTemplateVersion }.AsReadOnly();
        }

        public bool UpdateTemplate(ref IPersistentWorkflowTemplate previousTemplate)
        {
            var template = previousTemplate;
            if (template == null || template.TargetWorkflowModelVersion != 10)
                return false;

            template.TargetWorkflowModelVersion = 11;
            return true;
        }
    }
}
