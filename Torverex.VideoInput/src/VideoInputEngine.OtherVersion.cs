/*
 * Wraps the video input library: it owns one library instance, forwards the library's log messages
 * to log4net, and turns changes of the library's video source collection into live devices held by
 * the devices manager. Start initializes the library once and marks the engine running; Stop only
 * clears the running flag, while Dispose stops the engine, unsubscribes both handlers and disposes
 * the library. Each added video source becomes a live device that is added to the devices manager,
 * stored in a dictionary keyed by the source and then handed to the video source manager. Removals
 * and resets undo these steps, and the dictionary is shared state guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.DeviceManagement;
using Torverex.VideoInput.LibraryWrapper;
using log4net;

namespace Torverex.VideoInput
{
    internal sealed class VideoInputEngine : IVideoInputEngine
    {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(
                                                                     ModuleConfiguration.ModuleName,
                                                                     ModuleMessages.VideoInputEngineName
                                                              );

        private readonly VideoSourceCaptureDeviceBusInterface _captureDeviceBusInterface;
        private readonly VideoInputLibrary _videoInputLibrary;
        private readonly VideoInputTypes _videoInputTypes;
        private readonly IDevicesManager _devicesManager;
        private readonly VideoSourceManager _videoSourceManager;

        /// <summary>
        /// Maps each video source that got a live device to that device; it is written from the
        /// collection-changed handler under a lock on the dictionary itself, and it is the only
        /// record used to find which device to remove and which source to dispose.
        /// </summary>
        private readonly Dictionary<VideoSourceBase, ILiveDevice> _initializedLiveDevicesByVideoSource =
                new Dictionary<VideoSourceBase, ILiveDevice>();

        /// <summary>
        /// A single static delegate, so the same instance is subscribed in the constructor and
        /// unsubscribed in Dispose.
        /// </summary>
        private static readonly VideoInputLibraryLoggingEventHandler _videoInputLibraryLoggingEventHandler =
                VideoInputLibraryLoggingEvent;

        private bool _disposed;
        private bool _isRunning;

        #endregion

        public VideoInputEngine(
                IDevicesManager devicesManager,
                VideoSourceManager videoSourceManager,
                VideoInputTypes videoInputTypes,
                VideoSourceCaptureDeviceBusInterface captureDeviceBusInterface
        )
        {
            _devicesManager = devicesManager ?? throw new ArgumentNullException(nameof(devicesManager));
            _videoSourceManager = videoSourceManager
                                  ?? throw new ArgumentNullException(nameof(videoSourceManager));
            _videoInputTypes = videoInputTypes ?? throw new ArgumentNullException(nameof(videoInputTypes));
            _captureDeviceBusInterface = captureDeviceBusInterface
                                         ?? throw new ArgumentNullException(nameof(captureDeviceBusInterface));

            _videoInputLibrary = new VideoInputLibrary(true);
            _videoInputLibrary.LoggingEventHandler += _videoInputLibraryLoggingEventHandler;

            //NOTE events must be subscribed before first collection change
            ((INotifyCollectionChanged)_videoInputLibrary.VideoSources).CollectionChanged += VideoSourcesCollectionChanged;
        }

        public void Dispose()
        {
            // Guards against double disposal: a second call does nothing, so the library is
            // disposed once.
            if (_disposed == false)
            {
                // Stopping first keeps IsRunning consistent after disposal; Stop itself only
                // clears the flag.
                if (IsRunning)
                {
                    Stop();
                }

                _videoInputLibrary.LoggingEventHandler -= _videoInputLibraryLoggingEventHandler;
                ((INotifyCollectionChanged)_videoInputLibrary.VideoSources).CollectionChanged -= VideoSourcesCollectionChanged;

                _videoInputLibrary.Dispose();

                _disposed = true;
            }
        }

        #region Implementation of IVideoInputEngine

        /// <summary>
        ///     Gets an indication whether the video input engine is running.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;

            private set => _isRunning = value;
        }

        /// <summary>
        ///     Starts the video input engine.
        /// </summary>
        public bool Start()
        {
            if (IsRunning)
            {
                return false;
            }

            // If the library is already initialized but the engine was stopped, the engine is
            // marked running again. Stop does not uninitialize the library, so a restart after
            // Stop reuses it.
            if (_videoInputLibrary.IsInitialized == false)
            {
                _logger.Debug(ModuleMessages.VideoInputEngine_Start_Initializing);

                // On an unsupported system the engine stays stopped and Start returns false; the
                // warning is logged only on Windows NT platforms, and other platforms return false
                // without a log entry.
                if (VideoInputLibrary.IsSupported)
                {
                    _videoInputLibrary.Initialize();
                    // Running follows the library's own initialized state, so a failed Initialize
                    // leaves the engine stopped and Start returns false.
                    IsRunning = _videoInputLibrary.IsInitialized;
                }
                else
                {
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        _logger.Warn(ModuleMessages.MinimumOSRequiremensNotMet);
                    }

                    return false;
                }
            }
            else
            {
                IsRunning = true;
            }

            // True only when the engine ended up running; a call made while already running
            // returned false above.
            return IsRunning;
        }

        /// <summary>
        ///     Stops the video input engine.
        /// </summary>
        public void Stop()
        {
            if (IsRunning == false)
            {
                return;
            }

            // Only the flag is cleared; the library, its video sources and their live devices stay
            // in place.
            IsRunning = false;
        }

        #endregion

        private void VideoSourcesCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // Replace and Move actions match no case and are ignored.
            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var videoSource in eventArgs.NewItems.OfType<VideoSourceBase>())
                    {
                        // Throws ArgumentOutOfRangeException for any source type other than
                        // capture device, which leaves the remaining new items of this event
                        // unprocessed.
                        var device = CreateLiveDevice(videoSource, out var systemDeviceType);

                        _devicesManager.AddLiveDevice(device, systemDeviceType);

                        lock (_initializedLiveDevicesByVideoSource)
                        {
                            // Dictionary.Add throws if the same source object is already present,
                            // and by then its device has already been added to the devices
                            // manager.
                            _initializedLiveDevicesByVideoSource.Add(videoSource, device);
                        }

                        // The video source manager learns of the source only after its live device
                        // exists and is tracked.
                        _videoSourceManager.Initialize(videoSource);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var videoSource in eventArgs.OldItems.OfType<VideoSourceBase>())
                    {
                        // The source is removed from the video source manager even when no live
                        // device was recorded for it, but it is disposed only when one was.
                        _videoSourceManager.Remove(videoSource);

                        lock (_initializedLiveDevicesByVideoSource)
                        {
                            if (_initializedLiveDevicesByVideoSource.TryGetValue(videoSource,
                                                                                out var device))
                            {
                                // The device leaves the devices manager before the source it wraps
                                // is disposed.
                                _devicesManager.RemoveLiveDevice(device);
                                _initializedLiveDevicesByVideoSource.Remove(videoSource);

                                videoSource.Dispose();
                            }
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    lock (_initializedLiveDevicesByVideoSource)
                    {
                        // Every tracked device is removed and its source disposed inside the lock,
                        // and the dictionary is then cleared in one step, since entries cannot be
                        // removed while it is being enumerated.
                        foreach (var entry in _initializedLiveDevicesByVideoSource)
                        {
                            _devicesManager.RemoveLiveDevice(entry.Value);
                            entry.Key.Dispose();
                        }

                        _initializedLiveDevicesByVideoSource.Clear();
                    }

                    // Runs after the lock is released.
                    _videoSourceManager.Reset();
                    break;
            }
        }

        private ILiveDevice CreateLiveDevice(
                VideoSourceBase videoSource,
                out ISystemDeviceType systemDeviceType
        )
        {
            ILiveDevice liveDevice = null;
            systemDeviceType = null;

            // Only capture device sources are mapped: the device type comes from VideoInputTypes,
            // and the live device wraps the source in bus interface parameters for the shared
            // capture bus interface.
            switch (videoSource.VideoSourceType)
            {
                case VideoSourceType.CaptureDevice:
                    systemDeviceType = _videoInputTypes.CaptureDeviceInterfaceType;
                    liveDevice = new VideoSourceCaptureDevice(
                                                              _devicesManager,
                                                              LiveDeviceType.VideoSource,
                                                              new VideoSourceCaptureDeviceBusInterfaceParameters(
                                                                      videoSource as
                                                                              CaptureDeviceVideoSourceBase),
                                                              _captureDeviceBusInterface
                                                             );
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return liveDevice;
        }

        private static void VideoInputLibraryLoggingEvent(
                object sender,
                VideoInputLibraryLoggingEventArgs eventArgs
        )
        {
            // Maps library levels onto log4net levels one to one, except that Debug messages are
            // dropped and any unknown level is logged as Info.
            switch (eventArgs.LogLevel)
            {
                case VideoInputLibraryLogLevel.Fatal:
                    _logger.Fatal(eventArgs.Message);

                    break;
                case VideoInputLibraryLogLevel.Error:
                    _logger.Error(eventArgs.Message);

                    break;
                case VideoInputLibraryLogLevel.Warn:
                    _logger.Warn(eventArgs.Message);

                    break;
                case VideoInputLibraryLogLevel.Info:
                    _logger.Info(eventArgs.Message);

                    break;
                case VideoInputLibraryLogLevel.Debug:
                    break;
                default:
                    _logger.Info(eventArgs.Message);
                    break;
            }
        }
    }
}
