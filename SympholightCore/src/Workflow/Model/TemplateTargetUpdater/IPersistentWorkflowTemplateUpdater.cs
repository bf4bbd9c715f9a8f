namespace SympholightCore.Workflow.Model.TemplateTargetUpdater
{
    using System.Collections.ObjectModel;
    using SympholightCore.Workflow.Persistence;

    /// <summary>
    /// Brings a persisted template up to a newer format; the template is replaced in place through
    /// ref.
    /// </summary>
    public interface IPersistentWorkflowTemplateUpdater
    {
        /// <summary>
        /// Returns a list of workflow model versions that this template updater supports as updater source.
        /// </summary>
        /// <returns>List of supported (source) workflow model versions.</returns>
        ReadOnlyCollection<int> GetSupportedWorkflowModelVersions();

        /// <summary>
        /// Returns a list of workflow template versions that this template updater supports as an updater source.
        /// </summary>
        /// <returns>List of supported (source) template versions.</returns>
        ReadOnlyCollection<int> GetSupportedWorkflowTemplateVersions();

        /// <summary>
        /// Updates the given (source) template to a newer revision.
        /// </summary>
        /// <param name="previousTemplate">The template to convert as ref.</param>
        /// <returns>True on success, False on failure.</returns>
        bool UpdateTemplate(ref IPersistentWorkflowTemplate previousTemplate);
    }
}
