/*
 * Samples a live video source's current frame at a set of target positions and turns each sample
 * into a color, for use as a render effect. Several effect instances may share one remote video
 * source; two static dictionaries track which instances use each source and when each was last
 * prepared. A static one-second timer pauses sources not prepared for ten seconds, and Prepare
 * starts them again through a background task that retries once after thirty seconds. Positions
 * are mapped to byte offsets into the BGRA frame whenever the mapping is invalid. DoRender reads
 * pixels through those offsets under _videoLock; frame buffer change events hold the same lock
 * across a buffer swap.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Utils;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Scripting.Compatibility;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts.Enums;
using Torverex.VideoInput.Contracts.SourcesManagement;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed class MediaLiveVideoStreamEffectImpl : RenderEffectImpl<Vector2D, ProPhotoColor>
    {
        /// <summary>
        /// Users of each remote video source, shared by all instances; a source is paused only when
        /// its last user leaves. Guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<IRemoteVideoSourceDevice, HashSet<MediaLiveVideoStreamEffectImpl>> _videoSourceUsersDictionary =
            new Dictionary<IRemoteVideoSourceDevice, HashSet<MediaLiveVideoStreamEffectImpl>>();

        /// <summary>
        /// Last time each source was prepared, shared by all instances and read by the watchdog.
        /// When both dictionaries are locked, the users dictionary is taken first.
        /// </summary>
        private static readonly Dictionary<IRemoteVideoSourceDevice, DateTime> _videoSourceTimeoutDictionary = 
            new Dictionary<IRemoteVideoSourceDevice, DateTime>();

        /// <summary>
        /// Fires every 1000 ms; every constructed instance adds its handler, so each tick runs the
        /// handler once per subscribed instance.
        /// </summary>
        private static readonly System.Timers.Timer _videoSourceWatchdogTimer = new System.Timers.Timer(1000);

        private static readonly ILog _logger = LogManager.GetLogger("Log", "Video Input");

        private readonly IDevicesManager _devicesManager;

        private readonly IVideoSourceInterfaceTypes _videoSourceInterfaceTypes;

        /// <summary>
        /// Guards _remoteVideoSource, _mappingValid and _offsets. It is also held from
        /// FrameBufferChanging to FrameBufferChanged, so DoRender cannot read a frame while its
        /// buffer is swapped.
        /// </summary>
        private readonly object _videoLock = new object();

        /// <summary>
        /// Cancels the pending start-playback task and its retry; recreated on each initialization.
        /// </summary>
        private CancellationTokenSource _playTaskCancellationTokenSource;

        private IRemoteVideoSourceDevice _remoteVideoSource;

        private double _gammaRed = 1;

        private double _gammaGreen = 1;

        private double _gammaBlue = 1;

        /// <summary>
        /// Fraction of full brightness (0 to 1) below which a sample is forced to black; the
        /// property is in percent.
        /// </summary>
        private double _blackThreshold;

        private float[] _gammaTableRed;

        private float[] _gammaTableGreen;

        private float[] _gammaTableBlue;

        /// <summary>
        /// False whenever positions, ratio, source or frame buffer change; UpdateOffsets sets it to
        /// true only after building _offsets.
        /// </summary>
        private bool _mappingValid = false;

        private Vector2D[] _positions;

        /// <summary>
        /// Byte offset of each target position's pixel in the BGRA frame, or uint.MaxValue when the
        /// position falls outside the frame.
        /// </summary>
        private uint[] _offsets;

        /// <summary>
        /// Width divided by height of the effect size, as set by DoUpdateSize.
        /// </summary>
        private double _ratio;

        /// <summary>
        /// Stops Prepare from queuing a second start-playback task while one is pending; cleared by
        /// the task's continuation.
        /// </summary>
        private Boolean _startPlaybackTaskRunning;

        #region con/destructors

        public MediaLiveVideoStreamEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> bufferManager,
            IDevicesManager devicesManager, IVideoSourceInterfaceTypes videoSourceInterfaceTypes, 
            Object designTimeObjectIdentificator)
            : base(owner, MediaLiveVideoStreamEffect.Type, id, bufferManager, designTimeObjectIdentificator)
        {
            // The buffer manager is checked here even though the base constructor receives it
            // first.
            if (bufferManager == null)
            {
                throw new ArgumentNullException("bufferManager");
            }
            if (devicesManager == null)
            {
                throw new ArgumentNullException("devicesManager");
            }
            if (videoSourceInterfaceTypes == null)
            {
                throw new ArgumentNullException("videoSourceInterfaceTypes");
            }
            _devicesManager = devicesManager;
            _videoSourceInterfaceTypes = videoSourceInterfaceTypes;
            // Device add and remove events let the effect drop or pick up its source when the live
            // device changes.
            devicesManager.LiveDeviceAdded += HandleLiveDeviceAddedEvent;
            devicesManager.LiveDeviceRemoved += HandleLiveDeviceRemovedEvent;

            // The timer is static, so enabling it again from every constructor has no extra effect
            // after the first.
            _videoSourceWatchdogTimer.Elapsed += HandleWatchdogTimerElapsed;
            _videoSourceWatchdogTimer.Enabled = true;
        }

        #endregion

        #region RenderEffectImpl implementation

        public override void Prepare(long time, long length)
        {
            // Each call keeps the source alive: it rebuilds a stale mapping, refreshes the
            // watchdog timestamp and, if the source is not playing, starts it.
            base.Prepare(time, length);
            lock (_videoLock)
            {
                if (_remoteVideoSource != null)
                {
                    if (!_mappingValid)
                    {
                        // A mapping that stays invalid, for example because the capture format is
                        // not valid yet, is simply retried on the next Prepare.
                        UpdateOffsets();
                    }

                    // Update last use timestamp 
                    lock (_videoSourceTimeoutDictionary)
                    {
                        // Re-adding the entry here also restores a source the watchdog removed
                        // after pausing it.
                        _videoSourceTimeoutDictionary[_remoteVideoSource] = DateTime.Now;
                    }

                    // Check if video source has to be started and has not yet been requested to start
                    if (_remoteVideoSource.PlaybackState != VideoSourcePlaybackState.Playing && !_startPlaybackTaskRunning)
                    {
                        // The flag is set before Start so a second Prepare cannot queue a second
                        // task; the task is created cold and only runs from here.
                        _startPlaybackTaskRunning = true;
                        CreateStartPlaybackTask().Start();
                    }
                }
            }
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);
            // Tables are built once per gamma value so DoRender can look values up instead of
            // computing powers per sample.
            _gammaRed = GetPropertyValue(MediaLiveVideoStreamEffect.PropertyGammaRed);
            _gammaGreen = GetPropertyValue(MediaLiveVideoStreamEffect.PropertyGammaGreen);
            _gammaBlue = GetPropertyValue(MediaLiveVideoStreamEffect.PropertyGammaBlue);

            _gammaTableRed = CreateGammaTable(_gammaRed, GammaTableSteps);
            _gammaTableGreen = CreateGammaTable(_gammaGreen, GammaTableSteps);
            _gammaTableBlue = CreateGammaTable(_gammaBlue, GammaTableSteps);

            // A property value of 5 gives a threshold of 0.05.
            _blackThreshold = GetPropertyValue(MediaLiveVideoStreamEffect.PropertyBlackThreshold) / 100;

            // A fresh source is needed because OnDestroy cancels and disposes the previous one.
            _playTaskCancellationTokenSource = new CancellationTokenSource();
            _startPlaybackTaskRunning = false;

            lock (_videoLock)
            {
                // Drops any source from an earlier initialization before the specification's
                // source is looked up.
                UnregisterCurrentVideoSource();

                var videoSourceDescriptor = specification.GetPropertyValue(MediaLiveVideoStreamEffect.PropertyVideoSource);
                if (videoSourceDescriptor != null)
                {
                    // register for video source updates
                    _mappingValid = false;
                    // The lookup may return null when no device matches; RegisterVideoSourceUser
                    // ignores null. Unlike RegisterNewVideoSource, this path does not pause the
                    // source.
                    _remoteVideoSource = GetVideoSourceFromModel(videoSourceDescriptor);
                    RegisterVideoSourceUser(_remoteVideoSource);
                }
            }
        }

        protected override void OnDestroy()
        {
            lock (_videoLock)
            {
                // Invalidating the mapping first makes any DoRender after this point return false.
                _mappingValid = false;

                // Cancellation stops a pending start task or its 30-second retry from calling Play
                // on a source this instance no longer uses.
                _playTaskCancellationTokenSource?.Cancel();
                _playTaskCancellationTokenSource?.Dispose();
                _startPlaybackTaskRunning = false;

                // Unregister and destroy the internal video source
                UnregisterCurrentVideoSource();
            }

            // unregister from devices manager events
            _devicesManager.LiveDeviceAdded -= HandleLiveDeviceAddedEvent;
            // After this, device add or remove events no longer reach this instance.
            _devicesManager.LiveDeviceRemoved -= HandleLiveDeviceRemovedEvent;

            // Only this instance's handler is removed; the shared timer keeps running for the
            // others.
            _videoSourceWatchdogTimer.Elapsed -= HandleWatchdogTimerElapsed;

            // call base implementation
            base.OnDestroy();
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            // is this an AspectRatioAdaptableLayer related property ?
            if (property.Description == AspectRatioAdaptable.PropertyRatio)
            {
                _mappingValid = false;
            }
            else if (property.Description == MediaLiveVideoStreamEffect.PropertyVideoSource)
            {
                // A value that is not a descriptor is handled like null: the current source is
                // dropped.
                var propertyValue = property.Value as IVideoSourceDescriptor;
                if (propertyValue != null)
                {
                    var videoSource = GetVideoSourceFromModel(propertyValue);
                    lock (_videoLock)
                    {
                        // Reselecting the same source keeps the current registration and mapping.
                        if (videoSource != _remoteVideoSource)
                        {
                            _mappingValid = false;
                            RegisterNewVideoSource(videoSource);
                        }
                    }
                }
                else
                {
                    lock (_videoLock)
                    {
                        _mappingValid = false;
                        UnregisterCurrentVideoSource();
                    }
                }
            }
            else if (property.Description == MediaLiveVideoStreamEffect.PropertyBlackThreshold)
            {
                // Same percent-to-fraction conversion as in OnInitializing.
                _blackThreshold = GetPropertyValue(MediaLiveVideoStreamEffect.PropertyBlackThreshold) / 100;
            }
            else if (property.Description == MediaLiveVideoStreamEffect.PropertyGammaRed)
            {
                _gammaRed = GetPropertyValue(MediaLiveVideoStreamEffect.PropertyGammaRed);
                _gammaTableRed = CreateGammaTable(_gammaRed, GammaTableSteps);
            }
            else if (property.Description == MediaLiveVideoStreamEffect.PropertyGammaGreen)
            {
                _gammaGreen = GetPropertyValue(MediaLiveVideoStreamEffect.PropertyGammaGreen);
                _gammaTableGreen = CreateGammaTable(_gammaGreen, GammaTableSteps);
            }
            else if (property.Description == MediaLiveVideoStreamEffect.PropertyGammaBlue)
            {
                _gammaBlue = GetPropertyValue(MediaLiveVideoStreamEffect.PropertyGammaBlue);
                _gammaTableBlue = CreateGammaTable(_gammaBlue, GammaTableSteps);
            }
        }

        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            // Stored without taking _videoLock; the mapping is rebuilt on the next Prepare.
            _positions = positions;
            _mappingValid = false;
        }

        protected override void DoUpdateSize(Vector2D size)
        {
            // A 300 by 200 size gives 1.5. This is assumed to be taken as the aspect ratio by
            // GetRatioDependentSize in UpdateOffsets.
            double ratio = size.X / size.Y;
            // Any change larger than double.Epsilon counts, so practically every new ratio
            // invalidates the mapping.
            if (Math.Abs(_ratio - ratio) > double.Epsilon)
            {
                _ratio = ratio;
                lock (_videoLock)
                {
                    _mappingValid = false;
                }
            }
        }

        /// <summary>
        /// Returning false means no frame data was written to values. Channel i of values reads
        /// _offsets[startChannel + i], so startChannel plus values.Length must not exceed the
        /// number of positions.
        /// </summary>
        protected unsafe override Boolean DoRender(long position, long length, int startChannel, IValueBuffer<ProPhotoColor> values)
        {
            // lock until values are assigned.
            lock (_videoLock)
            {
                // validate current state
                if (!_mappingValid || _remoteVideoSource == null || _offsets == null)
                {
                    // Before the first valid mapping, or while a buffer swap holds the lock
                    // elsewhere and has invalidated it, nothing is rendered.
                    return false;
                }
                // get the current frame pixel pointer.
                var bgraPixelPointer = _remoteVideoSource.FrameBuffer;
                if (bgraPixelPointer == null)
                {
                    return false;
                }

                // sample color data to channels using offset mapping
                fixed (ProPhotoColor* pdst = values.Data)
                fixed (uint* pofs = &_offsets[startChannel])
                {
                    for (int i = 0, length1 = values.Length; i < length1; i++)
                    {
                        var offset = pofs[i];
                        // uint.MaxValue marks a position outside the frame; such channels become
                        // fully transparent black below.
                        if (offset < uint.MaxValue)
                        {
                            // BGRA
                            pdst[i].R = bgraPixelPointer[offset + 2] / 255f;
                            pdst[i].G = bgraPixelPointer[offset + 1] / 255f;
                            pdst[i].B = bgraPixelPointer[offset] / 255f;
                            pdst[i].A = 1f;

                            // A gamma within 0.001 of 1 is treated as identity and skips the table
                            // lookup.
                            if (Math.Abs(_gammaRed - 1.0) > 0.001d)
                            {
                                pdst[i].R = GetGammaCorrectedValue(ref _gammaTableRed, pdst[i].R, _gammaRed);
                            }
                            if (Math.Abs(_gammaGreen - 1.0) > 0.001d)
                            {
                                pdst[i].G = GetGammaCorrectedValue(ref _gammaTableGreen, pdst[i].G, _gammaGreen);
                            }
                            if (Math.Abs(_gammaBlue - 1.0) > 0.001d)
                            {
                                pdst[i].B = GetGammaCorrectedValue(ref _gammaTableBlue, pdst[i].B, _gammaBlue);
                            }

                            // Example: with a threshold of 0.05, R 0.02, G 0.04, B 0.06 average to
                            // 0.04 and become black; alpha stays 1. The average uses the
                            // gamma-corrected values.
                            if (_blackThreshold > 0)
                            {
                                var val = (pdst[i].R + pdst[i].G + pdst[i].B) / 3.0f;
                                if (val < _blackThreshold)
                                {
                                    pdst[i].R = 0.0f;
                                    pdst[i].G = 0.0f;
                                    pdst[i].B = 0.0f;
                                }
                            }
                        }
                        else
                        {
                            pdst[i].R = 0f;
                            pdst[i].G = 0f;
                            pdst[i].B = 0f;
                            pdst[i].A = 0f;
                        }
                    }
                }
            }
            return true;
        }

        #endregion

        #region internals

        /// <summary>
        /// The source is paused only when this instance was its last user; the field is cleared
        /// either way. Re-entering _videoLock is allowed because Monitor locks are reentrant.
        /// </summary>
        private void UnregisterCurrentVideoSource()
        {
            lock (_videoLock)
            {
                if (_remoteVideoSource != null)
                {
                    if (UnregisterVideoSourceUser(_remoteVideoSource))
                    {
                        // switch of host side rendering to preserve resources
                        try
                        {
                            _remoteVideoSource.Pause();
                        }
                        catch (Exception exc)
                        {
                            _logger.Error("Failed to pause video source playback.", exc);
                        }
                    }
                    _remoteVideoSource = null;
                }
            }
        }

        /// <summary>
        /// The new source is registered, then paused even if other instances use it; the next
        /// Prepare starts it again through the start-playback task.
        /// </summary>
        private void RegisterNewVideoSource(IRemoteVideoSourceDevice videoSource)
        {
            lock (_videoLock)
            {
                if (videoSource != _remoteVideoSource)
                {
                    UnregisterCurrentVideoSource();

                    // Configure new video source
                    if (videoSource != null)
                    {
                        RegisterVideoSourceUser(videoSource);

                        // switch of host side rendering to preserve resources.
                        try
                        {
                            videoSource.Pause();
                        }
                        catch (Exception exc)
                        {
                            _logger.Error("Failed to pause video source playback.", exc);
                        }
                    }

                    // Set new video source
                    _remoteVideoSource = videoSource;
                }
            }
        }

        /// <summary>
        /// Returns true only when this instance was the last user, in which case both dictionary
        /// entries for the source are removed. A source that is null or not in the dictionary
        /// returns false.
        /// </summary>
        private Boolean UnregisterVideoSourceUser(IRemoteVideoSourceDevice source)
        {
            Boolean videoSourceUnregistered = false;
            if (source != null)
            {
                // remove event handlers
                source.FrameBufferChanging -= HandleVideoSourceFrameBufferChanging;
                source.FrameBufferChanged -= HandleVideoSourceFrameBufferChanged;

                // remove user from dictionary and entry if necessary
                lock (_videoSourceUsersDictionary)
                {
                    HashSet<MediaLiveVideoStreamEffectImpl> users;
                    if (_videoSourceUsersDictionary.TryGetValue(source, out users))
                    {
                        // Handlers are removed before the dictionary update, so no more buffer
                        // swap events reach this instance.
                        users.Remove(this);
                        if (!users.Any())
                        {
                            _videoSourceUsersDictionary.Remove(source);
                            lock (_videoSourceTimeoutDictionary)
                            {
                                _videoSourceTimeoutDictionary.Remove(source);
                            }
                            videoSourceUnregistered = true;
                        }
                    }
                }
            }
            return videoSourceUnregistered;
        }

        /// <summary>
        /// Releases the lock taken by HandleVideoSourceFrameBufferChanging; the two events must
        /// arrive in pairs on the same thread.
        /// </summary>
        private void HandleVideoSourceFrameBufferChanged(object sender, EventArgs e)
        {
            Monitor.Exit(_videoLock);
        }

        private void HandleVideoSourceFrameBufferChanging(object sender, EventArgs e)
        {
            // The lock is held until FrameBufferChanged, so DoRender and UpdateOffsets wait for
            // the new buffer; the mapping is invalidated because the frame size may differ.
            Monitor.Enter(_videoLock);
            _mappingValid = false;
        }

        /// <summary>
        /// Event handlers are attached only when this instance is newly added to the source's set,
        /// so registering twice does not subscribe twice.
        /// </summary>
        private void RegisterVideoSourceUser(IRemoteVideoSourceDevice source)
        {
            if (source != null)
            {
                lock (_videoSourceUsersDictionary)
                {
                    if (!_videoSourceUsersDictionary.ContainsKey(source))
                    {
                        _videoSourceUsersDictionary[source] = new HashSet<MediaLiveVideoStreamEffectImpl>();
                    }

                    // entry may already exist
                    if (!_videoSourceUsersDictionary[source].Contains(this))
                    {
                        // register for event handlers
                        source.FrameBufferChanging += HandleVideoSourceFrameBufferChanging;
                        source.FrameBufferChanged += HandleVideoSourceFrameBufferChanged;
                        _videoSourceUsersDictionary[source].Add(this);
                    }
                }
            }
        }

        private IRemoteVideoSourceDevice GetVideoSourceFromModel(IVideoSourceDescriptor videoSourceDescriptor)
        {
            if (videoSourceDescriptor == null)
            {
                throw new ArgumentNullException("videoSourceDescriptor");
            }

            // The descriptor's identifier is matched against device identifiers or addresses by
            // the string overload.
            return GetVideoSourceFromModel(videoSourceDescriptor.Identifier);
        }

        /// <summary>
        /// Returns null for a null or empty identifier, when no device matches, or when the
        /// matching device's live object is not a live video source interface.
        /// </summary>
        private IRemoteVideoSourceDevice GetVideoSourceFromModel(String videoSourceIdentifier)
        {
            // validate device type interface
            if (!String.IsNullOrEmpty(videoSourceIdentifier))
            {
                // Only devices whose type the video source interface types support are considered.
                var candidates = _devicesManager.GetAllDevicesInShow().Where(device =>
                {
                    // Check if the device supports video source interface
                    return _videoSourceInterfaceTypes.IsSupportedType(device.DeviceType);
                });

                foreach (var videoSourceDevice in candidates)
                {

                    String deviceId = null;
                    IBusInterface busInterface = videoSourceDevice.SystemDevice.FindSoleInterface(_videoSourceInterfaceTypes.CaptureDeviceBusInterface.Type);
                    if (busInterface != null)
                    {
                        // A capture device is identified by its identifier attribute.
                        deviceId = busInterface.GetAttributeValue(_videoSourceInterfaceTypes.CaptureDeviceBusInterface.AttributeIdentifier);
                    }
                    else // Bus interface is maybe a network stream
                    {
                        busInterface = videoSourceDevice.SystemDevice.FindSoleInterface(_videoSourceInterfaceTypes.NetworkStreamBusInterface.Type);
                        if (busInterface != null)
                        {
                            // A network stream is identified by its IP attribute converted to
                            // text.
                            deviceId = busInterface.GetAttributeValue(_videoSourceInterfaceTypes.NetworkStreamBusInterface.AttributeIp).ToString();
                        }
                    }

                    // Check if we have found the device candidate that matches the video source id address
                    if (!String.IsNullOrEmpty(deviceId) && String.Equals(deviceId, videoSourceIdentifier, StringComparison.OrdinalIgnoreCase))
                    {
                        var liveInterface = videoSourceDevice.LiveDevice as ILiveVideoSourceInterface;
                        return liveInterface?.RemoteVideoSourceDevice;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs only for a capture device with a valid format; a valid format that is not a capture
        /// device throws, and an invalid format leaves the mapping invalid until a later call.
        /// </summary>
        private void UpdateOffsets()
        {
            if (!_mappingValid)
            {
                if (_positions != null && _remoteVideoSource != null)
                {
                    var capture = _remoteVideoSource as IRemoteVideoSourceCaptureDevice;
                    if (capture == null)
                    {
                        throw new NotImplementedException("Video source stream type currently not implemented.");
                    }
                    // validate frame source information
                    var captureFormat = capture.CaptureFormat;
                    if (!captureFormat.IsValid)
                    {
                        return;
                    }
                    IVideoFrameSize frameSize = captureFormat.FrameSize;
                    // Positions are scaled to the last pixel index, so 0 maps to the first pixel
                    // and 1 to the last.
                    double maxWidth = frameSize.Width - 1;
                    double maxHeight = frameSize.Height - 1;
                    // apply ratio if needed, it will be adjusted to 3x2 effect later
                    this.GetRatioDependentSize(_ratio, ref maxWidth, ref maxHeight);
                    // When the ratio shrinks the area, the crop is centered; the start values are
                    // half of what was removed.
                    double hStart = ((frameSize.Width - 1) - maxWidth) / 2;
                    double vStart = ((frameSize.Height - 1) - maxHeight) / 2;
                    // Offsets are rebuilt from scratch, one per target position.
                    int length = _positions.Length;
                    _offsets = new uint[length];
                    uint stride = frameSize.Width; // BGRA Pixels = 4 Bytes
                    for (int i = 0; i < length; i++)
                    {
                        Vector2D position = _positions[i];
                        var x = (int)Math.Round(hStart + (position.X * maxWidth));
                        // Y is flipped so position Y 1 is the top row. Example: in a 1920 by 1080
                        // frame with no cropping, position (0.5, 0.5) rounds to x 960, y 540,
                        // giving offset 4 * (540 * 1920 + 960) = 4151040; position (0, 1) gives
                        // offset 0.
                        var y = (int)Math.Round(vStart + ((1 - position.Y) * maxHeight));
                        if ((x >= 0) && (x < frameSize.Width) && (y >= 0) && (y < frameSize.Height))
                        {
                            _offsets[i] = (uint)(4 * ((y * stride) + x));
                        }
                        else
                        {
                            _offsets[i] = uint.MaxValue;
                        }
                    }
                    // Set only after every offset is written, so DoRender never sees a partly
                    // built table as valid.
                    _mappingValid = true;
                }
            }
        }

        /// <summary>
        /// The reference to the removed device is kept, so HandleLiveDeviceAddedEvent can compare
        /// identifiers when a device returns; the source is not paused here.
        /// </summary>
        private void HandleLiveDeviceRemovedEvent(object sender, ValueEventArgs<ILiveDevice> e)
        {
            var deviceInterface = e.Value as ILiveVideoSourceCaptureDeviceInterface;
            lock (_videoLock)
            {
                // Matches only when the removed device is the one currently used.
                if ((deviceInterface != null) && deviceInterface.RemoteVideoSourceDevice == _remoteVideoSource)
                {
                    UnregisterVideoSourceUser(_remoteVideoSource);
                    _mappingValid = false;
                }
            }
        }

        private void HandleLiveDeviceAddedEvent(object sender, ValueEventArgs<ILiveDevice> e)
        {
            var deviceInterface = e.Value as ILiveVideoSourceCaptureDeviceInterface;
            if (deviceInterface != null)
            {
                lock (_videoLock)
                {
                    // A re-added device with the current source's identifier is looked up again
                    // and registered as this instance's source.
                    if ((_remoteVideoSource != null) && String.Equals(deviceInterface.Identifier, _remoteVideoSource.Identifier, StringComparison.OrdinalIgnoreCase))
                    {
                        _mappingValid = false;
                        // If the lookup returns the same object already held,
                        // RegisterNewVideoSource does nothing.
                        RegisterNewVideoSource(GetVideoSourceFromModel(deviceInterface.Identifier));
                    }
                }
            }
        }

        /// <summary>
        /// Watchdog callback function for video sources which were not used for more than 10 seconds
        /// </summary>
        private void HandleWatchdogTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Enter critical section
            lock (_videoSourceTimeoutDictionary)
            {
                // Timestamps come from Prepare, so a source counts as idle when no instance using
                // it has been prepared for ten seconds.
                var now = DateTime.Now;
                // Sources are collected first because a dictionary cannot be changed while it is
                // enumerated.
                var videoSourcesToRemove = new List<IRemoteVideoSourceDevice>(_videoSourceTimeoutDictionary.Count);

                // Check for timeouts
                foreach (var videoSourceTimeoutPair in _videoSourceTimeoutDictionary)
                {
                    if (now - videoSourceTimeoutPair.Value >= TimeSpan.FromSeconds(10))
                    {
                        var videoSource = videoSourceTimeoutPair.Key;
                        if (videoSource != null)
                        {
                            videoSourcesToRemove.Add(videoSource);
                            try
                            {
                                // Paused sources stay registered with their users; the next
                                // Prepare restores the timestamp and starts playback again.
                                videoSource.Pause(); // Disabling the video source fails if the video server is registered - pause instead!
                            }
                            catch (Exception exc)
                            {
                                _logger.Error("Failed to pause video source playback.", exc);
                            }
                        }
                    }
                }

                // Remove stopped video sources from timeout dictionary
                foreach (var videoSource in videoSourcesToRemove)
                {
                    // Removing the entry stops repeated pauses on later ticks and on the other
                    // instances' handlers in the same tick.
                    _videoSourceTimeoutDictionary.Remove(videoSource);
                }
            }
        }

        /// <summary>
        /// Returns a cold task that Prepare starts. The task returns true when nothing needs doing
        /// or Play succeeds, and false when Play fails or throws.
        /// </summary>
        private Task CreateStartPlaybackTask()
        {
            var cancellationToken = _playTaskCancellationTokenSource.Token;
            var startPlaybackTask = new Task<Boolean>(() =>
            {
                // A token already cancelled ends the task as cancelled before the lock is taken.
                if (cancellationToken.IsCancellationRequested)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                lock (_videoLock)
                {
                    // With no source, a source already playing, or a disabled source, true is
                    // returned so no retry is scheduled.
                    if (_remoteVideoSource == null || _remoteVideoSource.PlaybackState == VideoSourcePlaybackState.Playing || !_remoteVideoSource.Enabled)
                    {
                        return true;
                    }
                    try
                    {
                        _logger.Info($"The video source '{_remoteVideoSource.Name}' is currently not playing. Trying to start playback ...");
                        return _remoteVideoSource.Play();
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }, cancellationToken);

            // The continuation shares the token, so after cancellation it may not run; OnDestroy
            // and OnInitializing clear the running flag themselves.
            startPlaybackTask.ContinueWith(antecedent =>
            {
                if (!antecedent.Result)
                {
                    // Try again after some time.
                    _logger.Warn($"Failed to start video source playback. Retrying in {30} seconds ...");
                    // Waits 30000 ms, or ends early when the token is cancelled.
                    Task.Delay(30000, cancellationToken).Wait(cancellationToken);
                    
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        lock (_videoLock)
                        {
                            try
                            {
                                if (_remoteVideoSource != null && _remoteVideoSource.Enabled)
                                {
                                    _logger.Info($"Trying to reset the video source {_remoteVideoSource.Name} ...");
                                    // Turning the source off and on before Play resets it; this is
                                    // tried once, and later Prepare calls queue new attempts.
                                    _remoteVideoSource.Enabled = false;
                                    _remoteVideoSource.Enabled = true;
                                    _remoteVideoSource.Play();
                                }
                            }
                            catch (Exception exc)
                            {
                                _logger.Error("Failed to reset the video source.", exc);
                            }
                        }
                    }
                }
                // Cleared whether or not playback started, so the next Prepare that finds the
                // source not playing queues another attempt.
                _startPlaybackTaskRunning = false;
            }, cancellationToken);

            return startPlaybackTask;
        }

        #endregion
    }
}
