using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Scripting;
using Torverex.Devices.Configuration;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Scripting.Compatibility;
using Torverex.Sympholight.EDmx;
using SympholightCore.Arrangement;
using SympholightCore.Scripting.Model;
using SympholightCore.Workflow.Model;
using LayoutModel = Torverex.Devices.Arrangement.LayoutModel;

namespace SympholightCore.AppConfiguration
{
    /// <summary>
    /// Owns the design-time models of one show (system, layout, content, scenes, RDM, scripts,
    /// workflow and the eDMX repositories). The show is dirty while any of its editable models is;
    /// setting <see cref="IsDirty"/> sets or clears every model.
    /// </summary>
    public sealed class ModelLifetimeManager
    {
        /// <summary>
        /// Name of the design-time content of a show.
        /// </summary>
        public const string DesignTimeContentName = "Show";

        public ModelLifetimeManager(
            SystemModel systemModel,
            RdmDesignTimeModel rdmDesignTimeModel,
            IScriptModel scriptModel,
            LayoutModel layoutModel,
            ArtNetUniverseRepositorySympholight artNetUniverseRepository,
            StreamingAcnUniverseRepositorySympholight streamingAcnUniverseRepository,
            SequenceRepositorySympholight sequenceRepository,
            bool createRuntimeWorkflowModel)
        {
            SystemModel = systemModel ?? throw new ArgumentNullException(nameof(systemModel));
            RdmDesignTimeModel = rdmDesignTimeModel ?? throw new ArgumentNullException(nameof(rdmDesignTimeModel));
            ScriptModel = (ScriptModel)(scriptModel ?? throw new ArgumentNullException(nameof(scriptModel)));
            LayoutModel = layoutModel ?? throw new ArgumentNullException(nameof(layoutModel));
            ArtNetUniverseRepository = artNetUniverseRepository ?? throw new ArgumentNullException(nameof(artNetUniverseRepository));
            StreamingAcnUniverseRepository = streamingAcnUniverseRepository ?? throw new ArgumentNullException(nameof(streamingAcnUniverseRepository));
            SequenceRepository = sequenceRepository ?? throw new ArgumentNullException(nameof(sequenceRepository));
            CreateRuntimeWorkflowModel = createRuntimeWorkflowModel;

            DesignTimeContent = new DesignTimeContent(DesignTimeContentName);
            SceneModel = new SceneModel();
            DesignTimeWorkflowModel = new DesignTimeWorkflowModel();
        }

        #region Properties
        public SystemModel SystemModel { get; }

        public RdmDesignTimeModel RdmDesignTimeModel { get; }

        public ScriptModel ScriptModel { get; }

        public LayoutModel LayoutModel { get; }

        public DesignTimeContent DesignTimeContent { get; }

        public SceneModel SceneModel { get; }

        public DesignTimeWorkflowModel DesignTimeWorkflowModel { get; }

        public ArtNetUniverseRepositorySympholight ArtNetUniverseRepository { get; }

        public StreamingAcnUniverseRepositorySympholight StreamingAcnUniverseRepository { get; }

        public SequenceRepositorySympholight SequenceRepository { get; }

        /// <summary>
        /// False on server hardware, where no runtime workflow model is run.
        /// </summary>
        public bool CreateRuntimeWorkflowModel { get; }

        /// <summary>
        /// True while any editable model of the show has unsaved changes.
        /// </summary>
        public bool IsDirty
        {
            get { return EditableModels.Any(m => m.IsDirty); }
            set
            {
                foreach (IEditableModel model in EditableModels)
                {
                    model.IsDirty = value;
                }
            }
        }

        private IEnumerable<IEditableModel> EditableModels
        {
            get
            {
                return new object[]
                       {
                           SystemModel, LayoutModel, DesignTimeContent, SceneModel, RdmDesignTimeModel, ScriptModel, DesignTimeWorkflowModel,
                           ArtNetUniverseRepository, StreamingAcnUniverseRepository, SequenceRepository
                       }.OfType<IEditableModel>();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets every model to its initial state, as for a new show.
        /// </summary>
        public void Reset()
        {
            foreach (IEditableModel model in EditableModels)
            {
                model.Reset();
            }
        }
        #endregion
    }
}
