/*
 * Observes a single design-time content model through the IModelObserver callbacks and keeps a
 * project-information object alive across model changes. Before a change it clears the engine's
 * runtime content and releases the reference it holds on that object. On resynchronize it creates
 * the object or re-references the existing one and makes sure it has exactly three post-render
 * steps. It then stamps the runtime copy with the current start-up time and, if configured, adds a
 * first sequence. The _showInformationReferenced flag pairs each AddReference with one Release.
 */
using System.Linq;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.OldRenderEngine.Effects;
using Torverex.OldRenderEngine.Engine.Core;
using System.Collections.Generic;
using SympholightCore.AppConfiguration;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.ContentModel
{
    public sealed class ContentModelObserver : IModelObserver
    {
        private readonly DesignTimeContent _designTimeContent;
        private readonly EngineCore _engine;
        private readonly DateTimeProvider _dateTimeProvider;
        /// <summary>
        /// When true, Resynchronize creates a sequence if the model contains none.
        /// </summary>
        private readonly bool _createInitialSequence;
        /// <summary>
        /// True from a Resynchronize that took a reference until the next PrepareModelChange
        /// releases it, so a release never happens without a matching reference.
        /// </summary>
        private bool _showInformationReferenced;

        public ContentModelObserver(DesignTimeContent designTimeContent, EngineCore engine, DateTimeProvider dateTimeProvider, bool createInitialSequence)
        {
            _designTimeContent = designTimeContent;
            _engine = engine;
            _dateTimeProvider = dateTimeProvider;
            _createInitialSequence = createInitialSequence;
        }

        #region IModelObserver Implementation
        public IEnumerable<Torverex.Scripting.Compatibility.IEditableModel> GetManagedModels()
        {
            // The only model this observer manages is the one passed to the constructor.
            return new DesignTimeContent[] { _designTimeContent };
        }

        public void BeforePrepareModelChange()
        {
            // nothing to do...
        }

        public void PrepareModelChange()
        {
            _engine.RuntimeContent.Clear();
            // release the old ProjectInformation
            if (_showInformationReferenced)
            {
                _showInformationReferenced = false;
                // Only the first project-information element found is released, matching the
                // single one referenced in Resynchronize.
                var showInfoDictionary = _designTimeContent.GetElementsByClass(ShowInformation.Class);
                if (showInfoDictionary.Count > 0)
                {
                    showInfoDictionary[0].Release();
                }
            }
        }

        /// <summary>
        /// Always returns true. CreateShowInfo already adds a reference, so both branches leave one
        /// reference taken by this observer before the flag is set.
        /// </summary>
        public bool Resynchronize()
        {
            // request a new ProjectInformation
            var showInfoDictionary = _designTimeContent.GetElementsByClass(ShowInformation.Class);
            if (showInfoDictionary.Count == 0)
            {
                CreateShowInfo();
            }
            else
            {
                // make sure the ProjectInformation is protected from beeing deleted
                showInfoDictionary[0].AddReference();
                EnsurePostRenderSteps(showInfoDictionary[0]);
            }
            _showInformationReferenced = true;

            // Update the startup time to start a new cue sequence:
            var projectInformation = _engine.RuntimeContent.GetObjectByIdentifier("ProjectInformation");
            projectInformation?.SetPropertyValue(ShowInformation.PropertyStartUpTime, _dateTimeProvider.Now);

            // Create an initial Sequence
            if (_createInitialSequence)
            {
                var sequenceDict = _designTimeContent.GetElementsByClass(Torverex.Content.Model.Sequence.Class);
                if (sequenceDict.Count == 0)
                {
                    _designTimeContent.CreateObject(Torverex.Content.Model.Sequence.Type);
                }
            }

            return true;
        }

        public void NotifyResynchronizeCompleted()
        {
            // nothing to do...
        }

        public bool PrepareSaveToStream()
        {
            // nothing to prepare...
            return true;
        }

        public void NotifySaveToStreamCompleted()
        {
            // nothing to do...
        }
        #endregion

        /// <summary>
        /// Only read when a new project-information object is created; changing these values later
        /// does not affect an existing object.
        /// </summary>
        public long DefaultFadeTimesForEffects { get; set; }
        public long DefaultFadeTimesForMedia { get; set; }

        #region Private Methods
        /// <summary>
        /// Builds the project-information object with its fixed display name and identifier, the
        /// two default fade times and opacity 100, then takes a reference on it.
        /// </summary>
        private void CreateShowInfo()
        {
            var showInfo = _designTimeContent.CreateObject(ShowInformation.Type);
            showInfo.SetPropertyValue(BaseContentClass.PropertyDisplayName, "Project Information");
            showInfo.SetPropertyValue(BaseContentClass.PropertyIdentifier, "ProjectInformation");

            showInfo.SetPropertyValue(ShowInformation.PropertyDefaultFadeTime, DefaultFadeTimesForEffects);
            showInfo.SetPropertyValue(ShowInformation.PropertyDefaultMediaFadeTime, DefaultFadeTimesForMedia);
            showInfo.SetPropertyValue(ShowInformation.PropertyOpacity, 100.0f);

            // protect the ProjectInformation from beeing deleted
            showInfo.AddReference();

            EnsurePostRenderSteps(showInfo);
        }

        /// <summary>
        /// Any count other than three, for example a saved object with two steps or none, replaces
        /// the whole collection with new color, intensity and RGBW steps. The old step objects are
        /// not reused.
        /// </summary>
        private void EnsurePostRenderSteps(DesignTimeContentObject showInfo)
        {
            // The cast assumes this property is an object-reference collection; any other property
            // type throws InvalidCastException.
            var property = (ObjectRefCollectionDesignTimeProperty)showInfo.GetProperty(ShowInformation.PropertyPostRenderSteps);

            if (property.Value == null || (property.Value.Count() != 3))
            {
                var list = new List<DesignTimeContentObject>(3)
                {
                    _designTimeContent.CreateObject(Torverex.Content.Model.Sequencer.PostRenderColorEffect.Type),
                    _designTimeContent.CreateObject(Torverex.Content.Model.Sequencer.PostRenderIntensityEffect.Type),
                    _designTimeContent.CreateObject(Torverex.Content.Model.Sequencer.PostRenderRgbwEffect.Type),
                };

                ((ObjectRefCollectionDesignTimeProperty)showInfo.GetProperty(ShowInformation.PropertyPostRenderSteps)).ReplaceCollection(list);
            }
        }
        #endregion
    }
}
