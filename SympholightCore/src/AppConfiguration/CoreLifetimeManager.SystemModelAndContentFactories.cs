/*
 * Wires the live system model to device topology and fills the render engine's runtime content
 * registry. One method builds RDM and DALI topology observers over the shared system model and
 * activates them along with the existing devices observer. The other casts the engine to its core
 * type and registers sequencer, effect, scene, fade, blend, animation and show-information
 * factories with its runtime content.
 */
using Torverex.Content.Model.Scenes;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Effects.Engine.Scenes;
using Torverex.OldRenderEngine.Effects.Engine.Sequencer;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;
using System;

namespace SympholightCore.AppConfiguration
{
    public sealed partial class CoreLifetimeManager : IDisposable
    {    
        #region • Non Public Methods •

        /// <summary>
        /// Both new observers watch the system model held by the model lifetime manager, and each
        /// is paired with its own device manager: one for RDM and one for DALI.
        /// </summary>
        private void RegisterSystemModelComponents()
        {
            // register components specific for live situation
            RdmShowTopologyObserver liveRdmObserver = new RdmShowTopologyObserver(_modelLifetimeManager.SystemModel, SympholightRdmManager);
            DaliSL.DaliShowTopologyObserver dalidevObserver = new DaliSL.DaliShowTopologyObserver(_modelLifetimeManager.SystemModel, SympholightDaliManager);
            // Only the DALI observer is handed to the show file manager, and that happens before
            // any of the three observers is activated.
            ShowFileManager.RegisterModelObserver(dalidevObserver);
            liveRdmObserver.Activate();
            _devicesObserver.Activate();
            dalidevObserver.Activate();
            _log.Info("Live topology initialized successfully.");
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if Engine is not an EngineCore, so this
        /// method only works with that engine type.
        /// </summary>
        private void RegisterContentObjectFactories()
        {
            // register content object factories
            var engineCore = (EngineCore) Engine;

            // sequencer effects
            engineCore.RuntimeContent.Register(new SequenceFactory());
            // The six effect sequence item factories share the engine pool, the multithreading
            // flag and the per-core minimum and maximum rendered function counts. They differ only
            // in dimension (2D or 3D) and in the buffer manager that matches their value type:
            // color, intensity or RGBW.
            engineCore.RuntimeContent.Register(new ColorEffect2DSequenceItemFactory(engineCore.Pool, ColorBufferManager, _configuration.ExtendedMultiThreading, _minimumRenderedFunctionsPerCore, _maximumRenderedFunctionsPerCore));
            engineCore.RuntimeContent.Register(new ColorEffect3DSequenceItemFactory(engineCore.Pool, ColorBufferManager, _configuration.ExtendedMultiThreading, _minimumRenderedFunctionsPerCore, _maximumRenderedFunctionsPerCore));
            engineCore.RuntimeContent.Register(new IntensityEffect2DSequenceItemFactory(engineCore.Pool, IntensityBufferManager, _configuration.ExtendedMultiThreading, _minimumRenderedFunctionsPerCore, _maximumRenderedFunctionsPerCore));
            engineCore.RuntimeContent.Register(new IntensityEffect3DSequenceItemFactory(engineCore.Pool, IntensityBufferManager, _configuration.ExtendedMultiThreading, _minimumRenderedFunctionsPerCore, _maximumRenderedFunctionsPerCore));
            engineCore.RuntimeContent.Register(new RgbwEffect2DSequenceItemFactory(engineCore.Pool, RgbwBufferManager, _configuration.ExtendedMultiThreading, _minimumRenderedFunctionsPerCore, _maximumRenderedFunctionsPerCore));
            engineCore.RuntimeContent.Register(new RgbwEffect3DSequenceItemFactory(engineCore.Pool, RgbwBufferManager, _configuration.ExtendedMultiThreading, _minimumRenderedFunctionsPerCore, _maximumRenderedFunctionsPerCore));
            engineCore.RuntimeContent.Register(new SequenceTriggerPointFactory());
            engineCore.RuntimeContent.Register(new MutexGroupFactory());

            // content scene factory
            engineCore.RuntimeContent.Register(new ContentSceneFactory<ProPhotoColor>(ContentSceneTypes.ColorType));
            // Each content scene factory is bound to one value type and its matching scene type
            // constant, the same three value kinds as the effect factories above.
            engineCore.RuntimeContent.Register(new ContentSceneFactory<HdrIntensity>(ContentSceneTypes.IntensityType));
            engineCore.RuntimeContent.Register(new ContentSceneFactory<RgbwColor>(ContentSceneTypes.RgbwType));
            engineCore.RuntimeContent.Register(new SequenceCueFactory());

            // fades and cues
            engineCore.RuntimeContent.Register(new FadeConfigurationFactory());

            // effect implementations
            RegisterEffects(engineCore.RuntimeContent);

            // register blend methods
            RegisterBlendMethods(engineCore.RuntimeContent);

            // register animation data
            RegisterAnimation(engineCore.RuntimeContent);

            // register show information factory
            engineCore.RuntimeContent.Register(new ShowInformationFactory(DateTimeProvider));

            // This is logged only after every registration call above has returned without
            // throwing.
            _log.Info("Base render components initialized successfully.");
        }

        #endregion
    }
}
