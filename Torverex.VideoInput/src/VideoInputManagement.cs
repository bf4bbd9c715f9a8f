/*
 * Drives the video input module through its lifecycle for the host. Initialize opens a nested
 * dependency-injection lifetime scope and subscribes to the interface repository's events, Start
 * activates the repository and then starts the engine, Stop reverses that, and Dispose detaches
 * the handlers and disposes the engine and the scope. The Initialized and Running flags make each
 * step run at most once until its counterpart resets it.
 */
using System;
using Autofac;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;

namespace Torverex.VideoInput
{
    internal class VideoInputManagement : IModuleManagement
    {
        #region Fields                                                                                                  

        /// <summary>
        /// Created in Initialize and disposed in Dispose; it stays null until Initialize has run.
        /// </summary>
        private ILifetimeScope _videoInputModuleLifetimeScope;

        private readonly IVideoSourceInterfaceRepository _videoSourceInterfaceRepository;

        private readonly IVideoInputEngine _videoInputEngine;

        #endregion Fields                                                                                               

        #region Constructors                                                                                            

        public VideoInputManagement(IVideoSourceInterfaceRepository videoSourceInterfaceRepository,
            IVideoInputEngine engine)
        {
            if (videoSourceInterfaceRepository == null)
                throw new ArgumentNullException(nameof(videoSourceInterfaceRepository));
            if (engine == null) throw new ArgumentNullException(nameof(engine));

            _videoSourceInterfaceRepository = videoSourceInterfaceRepository;
            _videoInputEngine = engine;
        }

        #endregion Constructors                                                                                         

        #region Properties                                                                                              

        public string Name => @"VideoInput";

        public bool Initialized { get; private set; } = false;

        public bool Running { get; private set; } = false;

        #endregion Properties                                                                                           

        #region Methods                                                                                                 

        /// <summary>
        /// Always returns true; calling it again after the first time changes nothing.
        /// </summary>
        public bool Initialize()
        {
            if (!Initialized)
            {
                _videoInputModuleLifetimeScope =
                    IoC.GetNestedLifetimeScope(VideoInputLifetimeScope.VideoInputModuleLifetimeScope);

                _videoSourceInterfaceRepository.InterfaceAdded += HandleInterfaceAdded;
                _videoSourceInterfaceRepository.InterfaceRemoved += HandleInterfaceRemoved;

                Initialized = true;
            }

            return true;
        }

        /// <summary>
        /// Returns false both when the module is already running and when the engine fails to
        /// start; in the latter case Running stays false, so a later Start tries again and
        /// activates the repository again first.
        /// </summary>
        public bool Start()
        {
            if (!Running)
            {
                _videoSourceInterfaceRepository.Activate();

                if (!_videoInputEngine.Start())
                {
                    return false;
                }

                Running = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always returns true, even when the module was not running; the engine is stopped only if
        /// it reports itself running.
        /// </summary>
        public bool Stop()
        {
            if (Running)
            {
                _videoSourceInterfaceRepository.Deactivate();

                if (_videoInputEngine.IsRunning)
                {
                    _videoInputEngine.Stop();
                }

                Running = false;
            }

            return true;
        }

        /// <summary>
        /// Runs only after Initialize and resets Initialized, so a second call does nothing; the
        /// engine's own Dispose stops it first if it is still running.
        /// </summary>
        public void Dispose()
        {
            if (Initialized)
            {
                _videoSourceInterfaceRepository.InterfaceAdded -= HandleInterfaceAdded;
                _videoSourceInterfaceRepository.InterfaceRemoved -= HandleInterfaceRemoved;

                _videoInputEngine.Dispose();
                _videoInputModuleLifetimeScope.Dispose();
                Initialized = false;
            }
        }

        private static void HandleInterfaceRemoved(object sender, ValueEventArgs<IVideoSourceInterface> e)
        {
        }

        private static void HandleInterfaceAdded(object sender, ValueEventArgs<IVideoSourceInterface> e)
        {
        }

        #endregion Methods                                                                                              
    }
}
