/*
 * Bridges the native video input library to the device management layer and the source list. The
 * engine owns the library instance, forwards its log messages to log4net and listens to changes in
 * the library's video source collection. Each source that appears becomes a live device registered
 * with the devices manager and a descriptor in the source manager, and both are torn down again on
 * removal or reset. Start initialises the library once, and IsRunning follows that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.DeviceManagement;
using Torverex.VideoInput.LibraryWrapper;
using Torverex.VideoInput.SourcesManagement;
using log4net;
using PlatformID = System.PlatformID;

namespace Torverex.VideoInput
{
    using Environment = System.Environment;

    internal class VideoInputEngine : IVideoInputEngine
    {
        #region Fields                                                                                                  

        private readonly VideoSourceCaptureDeviceBusInterface _captureDeviceBusInterface;

		private readonly VideoInputLibrary _inputLibrary;

        private readonly VideoSourceInterfaceTypes _videoSourceInterfaceTypes;

		private readonly IDevicesManager _devicesManager;

		private readonly VideoSourceManager _sourcesManager;

		/// <summary>
		/// Maps each library source to the live device registered for it, so the Remove and Reset
		/// branches can unregister exactly that device; every access is made under a lock on the
		/// dictionary itself.
		/// </summary>
		private readonly Dictionary<IVideoSource, ILiveDevice> _videoSourceDictionary =
            new Dictionary<IVideoSource, ILiveDevice>();

		private bool _isDisposed;

		#endregion Fields                                                                                               

		#region Constructors                                                                                            

		public VideoInputEngine(IDevicesManager devicesManager, VideoSourceManager sourcesManager,
			VideoSourceInterfaceTypes videoSourceInterfaceTypes,
			VideoSourceCaptureDeviceBusInterface captureDeviceBusInterface)
		{
			if (devicesManager == null) throw new ArgumentNullException(nameof(devicesManager));
			if (sourcesManager == null) throw new ArgumentNullException(nameof(sourcesManager));
			if (videoSourceInterfaceTypes == null) throw new ArgumentNullException(nameof(videoSourceInterfaceTypes));
			if (captureDeviceBusInterface == null) throw new ArgumentNullException(nameof(captureDeviceBusInterface));

			_devicesManager = devicesManager;
			_sourcesManager = sourcesManager;
			_videoSourceInterfaceTypes = videoSourceInterfaceTypes;
            _captureDeviceBusInterface = captureDeviceBusInterface;
            _inputLibrary = new VideoInputLibrary(true);
			// Both subscriptions are made here, before Start, and removed in Dispose; the source
			// collection is cast to INotifyCollectionChanged to reach its change event.
			_inputLibrary.LogEvent += _logEventCallback;
			((INotifyCollectionChanged)_inputLibrary.VideoSources).CollectionChanged += HandleVideoSourcesCollectionChanged;
		}

		#endregion Constructors                                                                                         

		#region Properties                                                                                              

		public bool IsRunning { get; private set; }

		#endregion Properties                                                                                           

		#region Methods                                                                                                 

		/// <summary>
		/// Stops the engine if needed, detaches both handlers from the library and only then
		/// disposes it; the flag makes repeated calls do nothing.
		/// </summary>
		public void Dispose()
		{
			if (!_isDisposed)
			{
				if (IsRunning)
				{
					Stop();
				}

				_inputLibrary.LogEvent -= _logEventCallback;
				((INotifyCollectionChanged)_inputLibrary.VideoSources).CollectionChanged -= HandleVideoSourcesCollectionChanged;
				_inputLibrary.Dispose();

				_isDisposed = true;
			}
		}

		/// <summary>
		/// Returns false when already running or when the platform lacks support, otherwise the
		/// library's initialisation state. Example: where IsSupported is false the library is never
		/// initialised and the call returns false, with a warning logged only on Win32NT platforms.
		/// </summary>
		public bool Start()
		{
			if (IsRunning)
			{
				return false;
			}

			// If the library was already initialised, it is not initialised again and IsRunning
			// follows its state.
			if (!_inputLibrary.IsInitialized)
			{
				_logger.Debug("Starting video input module.");

				if (VideoInputLibrary.IsSupported)
				{
					_inputLibrary.Initialize();
				}
				else
				{
					if (Environment.OSVersion.Platform == PlatformID.Win32NT)
					{
						_logger.Warn(Properties.Resources.MinimumOSRequiremensNotMet);
					}
					return false;
				}
			}

			IsRunning = _inputLibrary.IsInitialized;
			return IsRunning;
		}

		/// <summary>
		/// Only clears the flag; the library is not shut down, so a later Start finds it
		/// initialised, skips Initialize and sets IsRunning back to true.
		/// </summary>
		public void Stop()
		{
			if (!IsRunning)
			{
				return;
			}

			IsRunning = false;
		}

		private void HandleVideoSourcesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				{
					foreach (var item in e.NewItems.OfType<IVideoSource>())
					{
						// The live device is created and registered before it is stored and before
						// the descriptor is published; if CreateVideoSourceInterface throws for an
						// unsupported type, nothing is registered for that item and the remaining
						// new items of the event are not processed.
						var systemDevice = CreateVideoSourceInterface(item, out var systemDeviceType);
						_devicesManager.AddLiveDevice(systemDevice, systemDeviceType);
                        lock (_videoSourceDictionary)
                        {
                            _videoSourceDictionary.Add(item, systemDevice);
                        }

                        _sourcesManager.AddSource(item);
					}
				}
				break;

				case NotifyCollectionChangedAction.Remove:
				{
					foreach (var item in e.OldItems.OfType<IVideoSource>())
					{
						// The descriptor is removed even when no live device is mapped; the source
						// object is disposed only when a mapping existed.
						_sourcesManager.RemoveSource(item);
						lock (_videoSourceDictionary)
						{
							if (_videoSourceDictionary.TryGetValue(item, out var systemDevice))
							{
								_devicesManager.RemoveLiveDevice(systemDevice);
								_videoSourceDictionary.Remove(item);
								item.Dispose();
							}
						}
					}
				}
				break;

				case NotifyCollectionChangedAction.Reset:
				{
					lock (_videoSourceDictionary)
					{
						// Every mapped source is unregistered and disposed before the dictionary
						// is cleared, then the descriptor list is emptied to match.
						foreach (var item in _videoSourceDictionary)
						{
							_devicesManager.RemoveLiveDevice(item.Value);
							item.Key.Dispose();
						}

						_videoSourceDictionary.Clear();
					}

					_sourcesManager.ClearSources();
				}
				break;

				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
				{
					// do nothing
				}
				break;
			}
		}

        private ILiveDevice CreateVideoSourceInterface(IVideoSource item,
            out Devices.Contracts.Internal.Configuration.Types.ISystemDeviceType deviceType)
        {
            ILiveDevice systemDevice = null;

            // Only capture-device sources are supported; any other source type throws
            // ArgumentOutOfRangeException, which propagates into the Add handler.
            if (item.Type == VideoSourceType.CaptureDeviceSource)
            {
                deviceType = _videoSourceInterfaceTypes.CaptureDeviceInterfaceType;
                systemDevice = new LiveVideoSourceCaptureDeviceInterface(_devicesManager,
                    LiveDeviceType.VideoInput, new RemoteVideoSourceCaptureDevice(item as IVideoCaptureDeviceSource),
                    _captureDeviceBusInterface);
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }

            return systemDevice;
        }

		/// <summary>
		/// Maps library log levels onto log4net levels; Debug messages are dropped and any unlisted
		/// level is logged as Info.
		/// </summary>
		private static void HandleVideoInputLibraryLogEventCallback(object sender, VideoInputLibraryLoggingEventArgs e)
		{
			switch (e.LogLevel)
			{
				case VideoInputLibraryLogLevel.Fatal:
				{
					_logger.Fatal(e.Message);
				}
				break;

				case VideoInputLibraryLogLevel.Error:
				{
					_logger.Error(e.Message);
				}
				break;

				case VideoInputLibraryLogLevel.Warn:
				{
					_logger.Warn(e.Message);
				}
				break;

				case VideoInputLibraryLogLevel.Info:
				{
					_logger.Info(e.Message);
				}
				break;

				case VideoInputLibraryLogLevel.Debug:
				{
				}
				break;

				default:
				{
					_logger.Info(e.Message);
				}
				break;
			}
		}

		#endregion Methods                                                                                              

		#region Class Fields                                                                                            

		private static readonly ILog _logger = LogManager.GetLogger("Log", "Video Input");

		/// <summary>
		/// Held in a static field so the same delegate instance is used for subscribing in the
		/// constructor and unsubscribing in Dispose.
		/// </summary>
		private static readonly VideoInputLibraryLoggingEventHandler _logEventCallback =
			HandleVideoInputLibraryLogEventCallback;

		#endregion Class Fields                                                                                         
	}
}
