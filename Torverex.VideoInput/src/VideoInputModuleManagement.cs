/*
 * Drives the video input module through its life cycle of Initialize, Start, Stop and Dispose.
 * Initialize opens a nested lifetime scope and subscribes to the interface repository's added and
 * removed events. Start activates the repository and then starts the engine, and Stop deactivates
 * the repository and stops the engine. Dispose undoes Initialize, unsubscribing the handlers and
 * disposing the engine and the lifetime scope.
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
    internal sealed class VideoInputModuleManagement : IModuleManagement
    {
        #region Fields

        /// <summary>
        /// Set by Initialize and disposed by Dispose; null before the first Initialize.
        /// </summary>
        private ILifetimeScope _lifetimeScope;
        
        private readonly IVideoSourceInterfaceRepository _videoSourcInterfaceRepository;
        private readonly IVideoInputEngine _videoInputEngine;

        private bool _initialized;
        private bool _running;

        #endregion

        #region Constructors

        public VideoInputModuleManagement(
            IVideoSourceInterfaceRepository videoSourcInterfaceRepository, IVideoInputEngine videoInputEngine)
        {
            _videoSourcInterfaceRepository = videoSourcInterfaceRepository
                                             ?? throw new ArgumentNullException(nameof(videoSourcInterfaceRepository));
            _videoInputEngine = videoInputEngine
                                ?? throw new ArgumentNullException(nameof(videoInputEngine));
        }
        
     #endregion
        
        #region Implementation of IModuleManagement

        /// <summary>
        /// Gets the module name.
        /// </summary>
        public string Name => ModuleMessages.VideoInputModuleName;
                
        /// <summary>
        /// Gets an indication whether the module is initialized..
        /// </summary>
        public bool Initialized
        {
            get => _initialized;
            
            private set => _initialized = value;
        }
        
        /// <summary>
        /// Gets an indication whether the module is running.
        /// </summary>
        public bool Running
        {
            get => _running;
            
            private set => _running = value;
        }
        
        /// <summary>
        /// Initializes the module.
        /// </summary>
        public bool Initialize()
        {
            if (Initialized == false)
            {
                // Only runs on the first call; repeated calls neither open a second scope nor
                // subscribe the handlers twice.
                _lifetimeScope = IoC.GetNestedLifetimeScope(VideoInputLifetimeScope.VideoInputModuleLifetimeScope);

                _videoSourcInterfaceRepository.InterfaceAdded += VideoSourceInterfaceAdded;
                _videoSourcInterfaceRepository.InterfaceRemoved += VideoSourceInterfaceRemoved;
                
                Initialized = true;
            }
            
            // Returns true whether or not this call did the work.
            return true;
        }
        
        /// <summary>
        /// Starts the module.
        /// </summary>
        public bool Start()
        {
            if (Running == false)
            {
                // The repository is activated before the engine starts.
                _videoSourcInterfaceRepository.Activate();
                
                // If the engine fails to start, Start returns false and Running stays false, so a
                // later Start tries again.
                if (_videoInputEngine.Start() == false)
                {
                    return false;
                }
                Running = true;
                
                return true;
            }

            // Calling Start while already running returns false, the same result as a failed
            // start.
            return false;
        }
        
        /// <summary>
        /// Stops the module.
        /// </summary>
        public bool Stop()
        {
            if (Running)
            {
                _videoSourcInterfaceRepository.Deactivate();
                
                // The engine's Stop only clears its running flag, so the video library stays
                // initialized for a later Start.
                if (_videoInputEngine.IsRunning)
                {
                    _videoInputEngine.Stop();
                }
                Running = false;
            }
            
            // Returns true even when the module was not running.
            return true;
        }
        
        public void Dispose()
        {
            // Only an initialized module has handlers and a lifetime scope to release; Dispose
            // does not call Stop, though the engine's own Dispose stops it if it is running.
            if (Initialized)
            {
                _videoSourcInterfaceRepository.InterfaceAdded -= VideoSourceInterfaceAdded;
                _videoSourcInterfaceRepository.InterfaceRemoved -= VideoSourceInterfaceRemoved;
                
                _videoInputEngine.Dispose();
                
                _lifetimeScope.Dispose();
                
                // Clearing the flag makes a second Dispose do nothing, and a later Initialize
                // would open a new scope and subscribe again.
                Initialized = false;
            }
        }

        #endregion
        
        private static void VideoSourceInterfaceRemoved(object sender, ValueEventArgs<Torverex.VideoInput.Contracts.DeviceManagement.IVideoSourceInterface> eventArgs)
        {
        }

        private static void VideoSourceInterfaceAdded(object sender, ValueEventArgs<Torverex.VideoInput.Contracts.DeviceManagement.IVideoSourceInterface> eventArgs)
        {
        }
    }
}
