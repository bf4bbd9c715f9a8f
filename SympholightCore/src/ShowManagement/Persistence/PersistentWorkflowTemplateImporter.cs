/*
 * Imports a workflow template from an XML file and brings it up to the versions this importer
 * targets. Updaters must be registered before Import is called. Import deserializes the file and
 * rejects templates whose versions exceed the targets. It then loops, and on each pass the first
 * registered updater whose supported version lists contain the template's current versions
 * upgrades the template or replaces it. Missing files, access failures and deserialization
 * failures are logged and returned as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Model.TemplateTargetUpdater;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence
{
    public class PersistentWorkflowTemplateImporter : IPersistentWorkflowTemplateImporter
    {
        #region Private Fields

        /// <summary>
        /// _notify receives the failures that end Import before any update runs, while _logger
        /// records each update step and the update failure.
        /// </summary>
        private readonly ILog _notify = LogManager.GetLogger("Notify", "Workflow Designer");
        private readonly ILog _logger = LogManager.GetLogger("Log", "Workflow Designer");

        /// <summary>
        /// A template above either target is rejected, and one below is upgraded. Because the
        /// template target is 0, only a negative template version makes the template-version half
        /// of the loop condition true.
        /// </summary>
        private const int WorkflowTemplateVersion = 0;
        private const int TargetWorkflowVersion = 13;

        /// <summary>
        /// Registration order matters, since UpdateTemplate uses the first updater whose version
        /// lists match.
        /// </summary>
        private readonly List<IPersistentWorkflowTemplateUpdater> _registeredTemplateUpdater =
            new List<IPersistentWorkflowTemplateUpdater>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers an instance of <see cref="IPersistentWorkflowTemplateUpdater"/> to be used with this importer.
        /// </summary>
        /// <param name="templateUpdater"><see cref="IPersistentWorkflowTemplateUpdater"/> to register.</param>
        public void RegisterWorkflowTemplateUpdater(IPersistentWorkflowTemplateUpdater templateUpdater)
        {
            if (templateUpdater == null)
            {
                throw new ArgumentNullException("templateUpdater");
            }

            // Contains uses the list's equality comparison, so an instance that compares equal to
            // a registered one is also rejected.
            if (_registeredTemplateUpdater.Contains(templateUpdater))
            {
                throw new ArgumentException("The specified updater has already been registered.");
            }

            _registeredTemplateUpdater.Add(templateUpdater);
        }

        /// <summary>
        /// Creates a <see cref="IPersistentWorkflowTemplate"/> from an XML file.
        /// </summary>
        /// <param name="filePath">Path to XML workflow template file.</param>
        /// <param name="importedTemplate">The imported workflow template.</param>
        /// <returns><c>true</c> if the template could be imported. <c>false</c> otherwise.</returns>
        public bool Import(string filePath, out IPersistentWorkflowTemplate importedTemplate)
        {
            // The early failure returns hand back null. A failure after deserialization leaves the
            // deserialized or partly updated template here.
            importedTemplate = null;

            // The file is rejected before any stream is opened when the path is null, empty or not
            // an existing file.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                _notify.Error("Failed to import workflow template. No file could be found at the specified location.");
                return false;
            }

            try
            {
                var templateSerializer = new XmlSerializer(typeof (PersistentWorkflowTemplate));
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (var readStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        // With character checking off, characters outside XML's allowed range do
                        // not abort reading.
                        var readerSettings = new XmlReaderSettings { CheckCharacters = false };
                        using (var xmlReader = XmlReader.Create(readStream, readerSettings))
                        {
                            importedTemplate = (PersistentWorkflowTemplate) templateSerializer.Deserialize(xmlReader);
                        }
                    }
                    catch (InvalidOperationException ioEx)
                    {
                        _notify.Error(
                            "Failed to import workflow template. Error while deserializing the workflow template file.",
                            ioEx);
                        return false;
                    }
                }
            }
            catch (SecurityException sEx)
            {
                _notify.Error(
                    "Failed to import workflow template. Could not access the workflow template file due to missing permissions.",
                    sEx);
                return false;
            }
            catch (IOException ioEx)
            {
                _notify.Error(
                    "Failed to import workflow template. Could not access the workflow template file due I/O error.",
                    ioEx);
                return false;
            }
            catch (UnauthorizedAccessException uaEx)
            {
                _notify.Error(
                    "Failed to import workflow template. Could not access the workflow template file. The access was blocked by the operating system.",
                    uaEx);
                return false;
            }

            int currentTemplateVersion = importedTemplate.PersistentWorkflowTemplateVersion;
            int currentModelVersion = importedTemplate.TargetWorkflowModelVersion;

            // This is to prevent potentially incompatible "new" templates from being
            // imported under the assumption that the template versions are incremental
            if (currentModelVersion > TargetWorkflowVersion || currentTemplateVersion > WorkflowTemplateVersion)
            {
                // For example, a template with model version 14 is refused here, because it
                // exceeds the target of 13.
                _notify.Error(
                    "The chosen template was created with a newer Sympholight version and can therefore not be imported.");
                return false;
            }

            // This caps the loop so that an updater that reports success without raising either
            // version cannot repeat forever.
            const int maxSteps = 50;
            var numSteps = 0;

            // Perform a template update as long as the template version is lower than the target version
            while (currentTemplateVersion < WorkflowTemplateVersion ||
                   currentModelVersion < TargetWorkflowVersion)
            {
                ++numSteps;
                // The template is passed by ref because the updater may swap in a new instance,
                // which Import then keeps.
                var updateSuccessful = UpdateTemplate(ref importedTemplate);

                if (updateSuccessful)
                {
                    // The flag tells later code that the in-memory template differs from the file
                    // it was read from.
                    importedTemplate.HasUnsavedUpdaterChanges = true;
                    _logger.Info(string.Format("Updated template from version {0}.{1} to {2}.{3}",
                                               currentModelVersion,
                                               currentTemplateVersion,
                                               importedTemplate.TargetWorkflowModelVersion,
                                               importedTemplate.PersistentWorkflowTemplateVersion));
                }

                // Get the new template version and target model version
                currentTemplateVersion = importedTemplate.PersistentWorkflowTemplateVersion;
                // The versions are re-read because both the loop condition and the next updater
                // match depend on the updated values. For example, model version 11 goes to 12 on
                // one pass and to 13 on the next, and the loop then stops.
                currentModelVersion = importedTemplate.TargetWorkflowModelVersion;

                // This is reached when no updater matched, when the matching updater returned
                // false, or when the step cap is hit.
                if (!updateSuccessful || numSteps >= maxSteps)
                {
                    _logger.Warn(
                        "Updating workflow template failed or target versions of updater have not been set accordingly.");
                    return false;
                }
            }

            // The result is also true when the template already matched both targets and no update
            // ran.
            return true;
        }

        #endregion


        #region Private Methds

        /// <summary>
        /// Gets the first compatible IPersistentWorkflowTemplateUpdater and applies it to the
        /// IPersistentWorkflowTemplate, keeping a replacement instance set by the updater.
        /// </summary>
        /// <param name="template">Template to upgrade.</param>
        /// <returns></returns>
        private bool UpdateTemplate(ref IPersistentWorkflowTemplate template)
        {
            foreach (var currUpdater in _registeredTemplateUpdater)
            {
                // An updater matches only if both its template-version list and its model-version
                // list contain the template's current values.
                if (currUpdater.GetSupportedWorkflowTemplateVersions()
                    .Contains(template.PersistentWorkflowTemplateVersion) &&
                    currUpdater.GetSupportedWorkflowModelVersions().Contains(template.TargetWorkflowModelVersion))
                {
                    // The chosen updater's result is returned directly, so no other updater is
                    // tried in this pass.
                    return currUpdater.UpdateTemplate(ref template);
                }
            }

            // With no match, the template stays unchanged and Import treats the result as a
            // failure.
            return false;
        }

        #endregion
    }
}
