/*
 * Renders a bound live video source into a color effect buffer by sampling one source pixel per
 * output point. The factory passes its buffer manager, device manager and interface type set to
 * each new effect. The effect resolves a video source descriptor to a remote device, shares that
 * device with other effects through a static user set, and pauses it on binding. When Prepare
 * finds the device neither live nor playing, it starts a background task that resumes playback
 * and, if that fails, retries once after a delay. Prepare also rebuilds a per-point byte offset
 * table whenever the geometry or source changes, and RedefineCompatible reads pixels through that
 * table, then applies per-channel gamma and a black cutoff. A shared one-second timer pauses any
 * device that no effect has prepared for ten seconds.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Utils;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects;
using Torverex.Scripting.Compatibility;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts.SourcesManagement;
using Torverex.VideoInput.Contracts.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using log4net;
using MediaLiveVideoStreamEffectModel = Torverex.Content.Model.ColorEffects.Effects.MediaLiveVideoStreamEffect;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects {
    /// <summary>
    /// Factory for <see cref="MediaLiveVideoStreamEffect" />
    /// </summary>
    public sealed class MediaLiveVideoStreamEffectFactory : EffectFactory<ProPhotoColor> {

        private readonly IDevicesManager _devicesManager;
        private readonly IVideoSourceInterfaceTypes _videoSourceInterfaceTypes;

        public MediaLiveVideoStreamEffectFactory(IValueBufferManager<ProPhotoColor> manager, IDevicesManager devicesManager, IVideoSourceInterfaceTypes videoSourceInterfaceTypes)
            : base(MediaLiveVideoStreamEffectModel.Type, manager) {
            if (videoSourceInterfaceTypes == null) {
                throw new ArgumentNullException(nameof(videoSourceInterfaceTypes));
            }
            // devicesManager is stored without a check here, but the effect constructor throws on
            // null, so a null manager only surfaces when CreateInstance runs.
            _devicesManager = devicesManager;
            _videoSourceInterfaceTypes = videoSourceInterfaceTypes;
        }

        #region Overrides

        /// <summary>
        /// Each call builds a new effect that uses this factory's buffer manager and the shared
        /// device and interface type services; the effect binds no source until it initializes.
        /// </summary>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator) {
            return new MediaLiveVideoStreamEffect(owner, id, BufferManager, _devicesManager, _videoSourceInterfaceTypes, designTimeObjectIdentificator);
        }

        #endregion

    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects {
    /// <summary>
    /// Color effect that displays live video frames.
    /// </summary>
    internal sealed class MediaLiveVideoStreamEffect : AspectRatioAdaptable<Vector2D, ProPhotoColor> {

        /// <summary>
        /// Maps each remote device to the effects currently using it; a device stays in the map
        /// while its set is non-empty, and the last effect to leave pauses it. When _syncRoot is
        /// also needed it is taken first, and _lastActive is only taken inside this lock.
        /// </summary>
        private static readonly Dictionary<IRemoteVideoSourceDevice, HashSet<MediaLiveVideoStreamEffect>>
            MediaSourcesReferenceCounter = new Dictionary<IRemoteVideoSourceDevice, HashSet<MediaLiveVideoStreamEffect>>();

        /// <summary>
        /// Retry delay in seconds; the continuation multiplies it by 1000, so a failed resume waits
        /// 30 000 ms before toggling the device.
        /// </summary>
        private const int CONNECTION_REESTABLISH_DELAY = 30;

        /// <summary>
        /// Guards _video, the offset table and its validity flag; SourceFrameBufferChanging also
        /// holds it across a source buffer swap, so rendering blocks until the swap finishes.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly IDevicesManager _devicesManager;
        private readonly IVideoSourceInterfaceTypes _videoSourceInterfaceTypes;
        /// <summary>
        /// Static, so all instances share one one-second tick; every constructor adds its own
        /// Elapsed handler and enables the timer.
        /// </summary>
        private static readonly Timer _pauseWhenNotUsedTimer = new Timer(1000);
        /// <summary>
        /// Holds the last time Prepare saw each device in use; the timer pauses and drops entries
        /// older than ten seconds, and Prepare adds them back.
        /// </summary>
        private static readonly Dictionary<IRemoteVideoSourceDevice, DateTime>
            _lastActive = new Dictionary<IRemoteVideoSourceDevice, DateTime>();

        private static readonly ILog _logger = LogManager.GetLogger(typeof(MediaLiveVideoStreamEffect));

        /// <summary>
        /// Created in OnInitializing and cancelled in OnDestroy; its token stops pending resume
        /// tasks and the retry delay.
        /// </summary>
        private CancellationTokenSource _resumeModifierCancellationTokenSource;
        private IRemoteVideoSourceDevice _video;

        /// <summary>
        /// The property value divided by 100, so 10 gives 0.1; zero turns the cutoff off.
        /// </summary>
        private double _blackThreshold;
        /// <summary>
        /// Lookup tables built from the gamma values and passed to GetGamma; each one is rebuilt
        /// whenever its gamma property changes.
        /// </summary>
        private float[] _gammaRedTable;
        private float[] _gammaGreenTable;
        private float[] _gammaBlueTable;

        private double _gammaRed = 1.0;
        private double _gammaGreen = 1.0;
        private double _gammaBlue = 1.0;

        /// <summary>
        /// False whenever the offset table no longer matches the points, the ratio or the source;
        /// RedefineCompatible renders nothing while it is false, and Prepare rebuilds the table.
        /// </summary>
        private bool _currentFrameBufferValid;

        /// <summary>
        /// The normalized points to sample, taken from OnSrcPtsChanged; each becomes one entry of
        /// _frameBuffer.
        /// </summary>
        private Vector2D[] _destPts;
        /// <summary>
        /// Holds the byte offset into the source frame for each point, or uint.MaxValue for points
        /// that fall outside the frame.
        /// </summary>
        private uint[] _frameBuffer;
        private double _canvasRatio;
        /// <summary>
        /// Set when a resume task is started and cleared at the end of its continuation, so each
        /// instance has at most one resume pending.
        /// </summary>
        private bool _captureFrameIsReset;

        /// <summary>
        /// Validates the services, subscribes to live device arrival and removal, and attaches to
        /// the shared pause timer; no video source is bound until OnInitializing.
        /// </summary>
        public MediaLiveVideoStreamEffect(RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> manager, IDevicesManager devicesManager, IVideoSourceInterfaceTypes videoSourceInterfaceTypes, object designTimeObjectIdentificator)
            : base(owner, MediaLiveVideoStreamEffectModel.Type, id, manager, designTimeObjectIdentificator) {
            if (manager == null) {
                throw new ArgumentNullException(nameof(manager));
            }
            if (devicesManager == null) {
                throw new ArgumentNullException(nameof(devicesManager));
            }
            if (videoSourceInterfaceTypes == null) {
                throw new ArgumentNullException(nameof(videoSourceInterfaceTypes));
            }

            _devicesManager = devicesManager;
            _videoSourceInterfaceTypes = videoSourceInterfaceTypes;

            // OnDestroy removes these subscriptions and the timer handler; without that, the
            // device manager and the static timer would keep this instance reachable.
            _devicesManager.LiveDeviceAdded += DevicesManagerOnLiveDeviceAdded;
            _devicesManager.LiveDeviceRemoved += DevicesManagerOnLiveDeviceRemoved;

            _pauseWhenNotUsedTimer.Elapsed += _pauseWhenNotUsedTimer_Elapsed;
            _pauseWhenNotUsedTimer.Enabled = true;
        }

        #region Overrides

        /// <summary>
        /// Runs before each frame is rendered: rebuilds the offset table if it is invalid, marks
        /// the device active for the pause timer, and starts a background resume if the device is
        /// neither live nor playing.
        /// </summary>
        public override void Prepare(long time, long length) {
            base.Prepare(time, length);

            lock (_syncRoot) {
                if (_video != null) {
                    if (!_currentFrameBufferValid) {
                        // This can leave the table invalid if the capture format is not valid yet;
                        // the next Prepare tries again.
                        UpdateCurrentFrameBufferSize();
                    }

                    lock (_lastActive) {
                        // Refreshing this every frame keeps the timer from pausing a device that
                        // is being shown.
                        _lastActive[_video] = DateTime.Now;
                    }

                    // Starts a resume only when the source is not live and no earlier resume is
                    // still pending. 034's sources report Playing when they play, not PlayingLive.
                    if (_video.PlaybackState != VideoSourcePlaybackState.PlayingLive && _video.PlaybackState != VideoSourcePlaybackState.Playing && !_captureFrameIsReset) {
                        _captureFrameIsReset = true;
                        // CreateCaptureResumeTask returns the task unstarted and it is started
                        // here, so the worker runs off the render thread; the worker takes
                        // _syncRoot itself, so it waits until this Prepare releases the lock.
                        CreateCaptureResumeTask().Start();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the gamma and black threshold properties, builds the gamma tables and starts a
        /// fresh cancellation source, then releases any previous device and binds the one named by
        /// the video source property.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject specification) {
            base.OnInitializing(specification);

            _gammaRed = GetPropertyValue<double, double>(MediaLiveVideoStreamEffectModel.PropertyGammaRed);
            _gammaGreen = GetPropertyValue<double, double>(MediaLiveVideoStreamEffectModel.PropertyGammaGreen);
            _gammaBlue = GetPropertyValue<double, double>(MediaLiveVideoStreamEffectModel.PropertyGammaBlue);

            _gammaRedTable = GetGammaTable(_gammaRed, 500);
            _gammaGreenTable = GetGammaTable(_gammaGreen, 500);
            _gammaBlueTable = GetGammaTable(_gammaBlue, 500);

            _blackThreshold = GetPropertyValue<double, double>(MediaLiveVideoStreamEffectModel.PropertyBlackThreshold) / 100.0;

            _resumeModifierCancellationTokenSource = new CancellationTokenSource();
            _captureFrameIsReset = false;

            lock (_syncRoot) {
                ReleaseVideoSource();

                IVideoSourceDescriptor videoDescriptor = specification.GetPropertyValue<IVideoSourceDescriptor, IVideoSourceDescriptor>(MediaLiveVideoStreamEffectModel.PropertyVideoSource);
                if (videoDescriptor != null) {
                    _currentFrameBufferValid = false;
                    // If no matching device is in the show, FindVideoDevice returns null, and
                    // since _video was just cleared, binding null leaves the effect without a
                    // source.
                    BindVideoSource(FindVideoDevice(videoDescriptor));
                }
            }
        }

        /// <summary>
        /// Cancels pending resumes and releases the device, pausing it if this was its last user,
        /// then detaches from the device manager and the shared timer before the base cleanup.
        /// </summary>
        protected override void OnDestroy() {
            lock (_syncRoot) {
                _currentFrameBufferValid = false;

                _resumeModifierCancellationTokenSource?.Cancel();
                _resumeModifierCancellationTokenSource?.Dispose();
                _captureFrameIsReset = false;

                ReleaseVideoSource();
            }
            _devicesManager.LiveDeviceAdded -= DevicesManagerOnLiveDeviceAdded;
            _devicesManager.LiveDeviceRemoved -= DevicesManagerOnLiveDeviceRemoved;
            _pauseWhenNotUsedTimer.Elapsed -= _pauseWhenNotUsedTimer_Elapsed;

            base.OnDestroy();
        }
        /// <summary>
        /// Dispatches on the property description by reference: ratio and source changes invalidate
        /// the offset table, while threshold and gamma changes recompute their values and tables.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeProperty property) {
            base.OnPropertyChanged(property);

            if (ReferenceEquals(property.Description, AspectRatioAdaptable.PropertyRatio)) {
                _currentFrameBufferValid = false;
            }
            else if (ReferenceEquals(property.Description, MediaLiveVideoStreamEffectModel.PropertyVideoSource)) {
                // If the descriptor resolves to the device already bound, nothing changes and the
                // table stays valid.
                if (property.Value is IVideoSourceDescriptor videoDescriptor) {
                    var remoteVideoSourceDevice = FindVideoDevice(videoDescriptor);

                    lock (_syncRoot) {
                        if (!ReferenceEquals(remoteVideoSourceDevice, _video)) {
                            _currentFrameBufferValid = false;
                            BindVideoSource(remoteVideoSourceDevice);
                        }
                    }
                }
                else {
                    // A null or non-descriptor value unbinds the source, which pauses it if no
                    // other effect uses it.
                    lock (_syncRoot) {
                        _currentFrameBufferValid = false;
                        ReleaseVideoSource();
                    }
                }
            }
            else if (ReferenceEquals(property.Description, MediaLiveVideoStreamEffectModel.PropertyBlackThreshold)) {
                _blackThreshold = GetPropertyValue<double, double>(MediaLiveVideoStreamEffectModel.PropertyBlackThreshold) / 100.0;
            }
            else if (ReferenceEquals(property.Description, MediaLiveVideoStreamEffectModel.PropertyGammaRed)) {
                _gammaRed = GetPropertyValue<double, double>(MediaLiveVideoStreamEffectModel.PropertyGammaRed);
                _gammaRedTable = GetGammaTable(_gammaRed, 500);
            }
            else if (ReferenceEquals(property.Description, MediaLiveVideoStreamEffectModel.PropertyGammaGreen)) {
                _gammaGreen = GetPropertyValue<double, double>(MediaLiveVideoStreamEffectModel.PropertyGammaGreen);
                _gammaGreenTable = GetGammaTable(_gammaGreen, 500);
            }
            else if (ReferenceEquals(property.Description, MediaLiveVideoStreamEffectModel.PropertyGammaBlue)) {
                _gammaBlue = GetPropertyValue<double, double>(MediaLiveVideoStreamEffectModel.PropertyGammaBlue);
                _gammaBlueTable = GetGammaTable(_gammaBlue, 500);
            }
        }

        /// <summary>
        /// Stores the new sample points; the table is rebuilt at the next Prepare.
        /// </summary>
        protected override void OnSrcPtsChanged(Vector2D[] value) {
            _destPts = value;
            _currentFrameBufferValid = false;
        }

        /// <summary>
        /// Example: a target of (16, 9) gives 1.777…; the table is only invalidated when this ratio
        /// actually changes.
        /// </summary>
        protected override void OnTargetDestPtsRatiosChanged(Vector2D value) {
            double destRatio = value.X / value.Y;

            if (Math.Abs(_canvasRatio - destRatio) > double.Epsilon) {
                _canvasRatio = destRatio;
                lock (_syncRoot) {
                    _currentFrameBufferValid = false;
                }
            }
        }
        /// <summary>
        /// Fills the value buffer from the current source frame through the offset table, starting
        /// at entry frameBufferIndex and using one entry per buffer element, so the table must hold
        /// at least frameBufferIndex plus buffer.Length entries. Returns false and leaves the
        /// buffer untouched when the table is invalid, no source is bound, or the source has no
        /// frame.
        /// </summary>
        protected override unsafe bool RedefineCompatible(long time, long length, int frameBufferIndex, IValueBuffer<ProPhotoColor> buffer) {
            lock (_syncRoot) {
                //nothing to render while the pixel mapping is invalid or no video source is bound
                if (!_currentFrameBufferValid || _video == null || _frameBuffer == null) {
                    return false;
                }

                byte* sourceBegin = _video.FrameBuffer;
                if (sourceBegin == default(byte*)) {
                    //the source has no frame buffer yet
                    return false;
                }

                // While _syncRoot is held, SourceFrameBufferChanging has to wait, so a source that
                // raises it before swapping cannot swap its buffer while this loop runs.
                fixed (ProPhotoColor* destBegin = buffer.Data) {
                    fixed (uint* currentFrameBuffer = &_frameBuffer[frameBufferIndex]) {
                        ProPhotoColor* destEnd = destBegin + buffer.Length;
                        uint* index = currentFrameBuffer;
                        for (var dest = destBegin; dest != destEnd; dest++) {
                            uint i = *index++;
                            // uint.MaxValue marks a point outside the frame; such points become
                            // transparent black.
                            if (i < uint.MaxValue) {
                                var source = sourceBegin + i;

                                // Bytes are read in blue, green, red order from each 4-byte pixel,
                                // and each is scaled from 0–255 to 0–1, so 128 becomes about
                                // 0.502.
                                dest->R = source[2] / 255.0f;
                                dest->G = source[1] / 255.0f;
                                dest->B = source[0] / 255.0f;
                                dest->A = 1f;

                                // Gamma is skipped when it is within 0.001 of 1, so a value of
                                // 1.0005 renders as if it were 1.
                                if (Math.Abs(_gammaRed - 1.0) > 0.001) {
                                    dest->R = GetGamma(ref _gammaRedTable, dest->R, _gammaRed);
                                }

                                if (Math.Abs(_gammaGreen - 1.0) > 0.001) {
                                    dest->G = GetGamma(ref _gammaGreenTable, dest->G, _gammaGreen);
                                }

                                if (Math.Abs(_gammaBlue - 1.0) > 0.001) {
                                    dest->B = GetGamma(ref _gammaBlueTable, dest->B, _gammaBlue);
                                }

                                // Example with a threshold of 0.1: R 0.05, G 0.08 and B 0.11
                                // average 0.08, which is below the cutoff, so the pixel turns
                                // black while its alpha stays 1.
                                if (_blackThreshold > 0 && (dest->R + dest->G + dest->B) / 3.0f < _blackThreshold) {
                                    dest->R = 0.0f;
                                    dest->G = 0.0f;
                                    dest->B = 0.0f;
                                }
                            }
                            else {
                                dest->R = 0.0f;
                                dest->G = 0.0f;
                                dest->B = 0.0f;
                                dest->A = 0.0f;
                            }
                        }
                    }
                }
            }
            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fully releases the current source.
        /// </summary>
        /// <remarks>This method does nothing if the video source has not been set yet.</remarks>
        private void ReleaseVideoSource() {
            // Pauses the device only if this effect was its last user, so other effects sharing it
            // keep playing; _video is cleared either way.
            lock (_syncRoot) {
                if (_video != null) {
                    if (UnreferenceVideoSource(_video)) {
                        try {
                            _video.Pause();
                        }
                        catch (Exception ex) {
                            _logger.Error("Exception caught trying to pause Source Video Device.", ex);
                        }
                    }
                    _video = null;
                }
            }
        }

        /// <summary>
        /// Fully sets the video source to the one specified.
        /// </summary>
        /// <param name="source">Video source to be used</param>
        /// <remarks>This method releases any previous valid video source regardless if temporary or full released.</remarks>
        private void BindVideoSource(IRemoteVideoSourceDevice source) {
            // Binding the device that is already bound does nothing. A new device is referenced
            // and paused right away, and Prepare resumes it once rendering needs it. Passing null
            // only releases the current one.
            lock (_syncRoot) {
                if (!ReferenceEquals(source, _video)) {
                    //fully release previous video source.
                    ReleaseVideoSource();

                    if (source != null) {
                        ReferenceVideoSource(source);
                        try {
                            source.Pause();
                        }
                        catch (Exception ex) {
                            _logger.Error("Exception caught trying to pause Source Video Device.", ex);
                        }
                    }

                    _video = source;
                }
            }
        }

        /// <summary>
        /// Detaches the buffer swap handlers and removes this instance from the device's user set.
        /// Returns true only when the set becomes empty, after also dropping the device from the
        /// activity map so the timer stops tracking it.
        /// </summary>
        private bool UnreferenceVideoSource(IRemoteVideoSourceDevice source) {
            if (source != null) {
                source.FrameBufferChanging -= SourceFrameBufferChanging;
                source.FrameBufferChanged -= SourceFrameBufferChanged;

                lock (MediaSourcesReferenceCounter) {
                    if (MediaSourcesReferenceCounter.TryGetValue(source, out HashSet<MediaLiveVideoStreamEffect> foundReferences)) {

                        foundReferences.Remove(this);
                        if (!foundReferences.Any()) {
                            MediaSourcesReferenceCounter.Remove(source);
                            lock (_lastActive) {
                                _lastActive.Remove(source);
                            }

                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Pairs with SourceFrameBufferChanging, which entered _syncRoot; Monitor.Exit must run on
        /// the thread that entered, so the source has to raise both events on the same thread.
        /// </summary>
        private void SourceFrameBufferChanged(object sender, EventArgs e) {
            //from here on out, the frame buffer referenced is ready to use again
            Monitor.Exit(_syncRoot);
        }

        /// <summary>
        /// Blocks access to the frame buffer of the source until its change is complete.
        /// </summary>
        private void SourceFrameBufferChanging(object sender, EventArgs e) {
            //after this the frame buffer of the source won't be useable until full change has been done.
            Monitor.Enter(_syncRoot);

            //invalidate frame buffer (this will cover the case of the source not changing frame buffer size)
            _currentFrameBufferValid = false;
        }

        /// <summary>
        /// Registers this instance as a user of the specified video source.
        /// </summary>
        private void ReferenceVideoSource(IRemoteVideoSourceDevice source) {
            // Creates the device's user set on first use; the Contains check keeps the handlers
            // from being attached twice when the same instance references a device again.
            if (source != null) {

                lock (MediaSourcesReferenceCounter) {
                    if (!MediaSourcesReferenceCounter.ContainsKey(source)) {
                        MediaSourcesReferenceCounter[source] = new HashSet<MediaLiveVideoStreamEffect>();
                    }

                    if (!MediaSourcesReferenceCounter[source].Contains(this)) {
                        source.FrameBufferChanging += SourceFrameBufferChanging;
                        source.FrameBufferChanged += SourceFrameBufferChanged;
                        MediaSourcesReferenceCounter[source].Add(this);
                    }
                }
            }
        }


        /// <summary>
        /// Throws on a null descriptor and matches on its Identifier.
        /// </summary>
        private IRemoteVideoSourceDevice FindVideoDevice(IVideoSourceDescriptor videoDescriptor) {

            if (videoDescriptor == null) {
                throw new ArgumentNullException(nameof(videoDescriptor));
            }
            return FindVideoDevice(videoDescriptor.Identifier);
        }

        /// <summary>
        /// Scans the devices in the show whose type the interface set supports. A device matches by
        /// the identifier attribute of its capture bus interface or, if it has none, by the IP
        /// attribute of its network stream interface, compared case-insensitively. Returns the
        /// first match's remote device, or null for an empty key, no match, or a live device
        /// without a video source interface.
        /// </summary>
        private IRemoteVideoSourceDevice FindVideoDevice(string key) {
            if (!string.IsNullOrEmpty(key)) {
                foreach (var managedDevice in _devicesManager
                    .GetAllDevicesInShow().Where(IsVideoSourceCaptureDevice)) {
                    string matchingKey = null;
                    IBusInterface videoOutput = managedDevice.SystemDevice.FindSoleInterface(_videoSourceInterfaceTypes.CaptureDeviceBusInterface.Type);
                    if (videoOutput != null) {
                        matchingKey = videoOutput.GetAttributeValue(_videoSourceInterfaceTypes.CaptureDeviceBusInterface.AttributeIdentifier);
                    }
                    else {
                        videoOutput = managedDevice.SystemDevice.FindSoleInterface(_videoSourceInterfaceTypes.NetworkStreamBusInterface.Type);
                        if (videoOutput != null) {
                            matchingKey = videoOutput.GetAttributeValue(_videoSourceInterfaceTypes.NetworkStreamBusInterface.AttributeIp).ToString();
                        }
                    }

                    if (!string.IsNullOrEmpty(matchingKey) && string.Equals(matchingKey, key, StringComparison.OrdinalIgnoreCase)) {
                        return (managedDevice.LiveDevice as ILiveVideoSourceInterface)?.RemoteVideoSourceDevice;
                    }
                }
            }
            //couldn't find it.
            return null;
        }

        /// <summary>
        /// Calculates the compatibility buffer of this instance, by using the specified ratio and the
        /// expression (position.x, position.y) -> (position.x * width, position.y * height)
        /// </summary>
        private void UpdateCurrentFrameBufferSize() {
            // Builds only when the table is invalid and both points and a source are present;
            // otherwise the previous table and flag are kept.
            if (!_currentFrameBufferValid && _destPts != null && _video != null) {
                if (_video is IRemoteVideoSourceCaptureDevice captureDevice) {
                    if (!captureDevice.CaptureFormat.IsValid) {
                        return;
                    }
                    var captureSize = captureDevice.CaptureFormat.FrameSize;

                    // The spans are width and height minus one so that normalized 0 and 1 land on
                    // the first and last pixel; AspectRatioHelper.Adjust may shrink them to the
                    // canvas ratio, and x and y then center the reduced area.
                    double remaidingWidth = captureSize.Width - 1;
                    double remaidingHeight = captureSize.Height - 1;

                    AspectRatioHelper.Adjust(this, _canvasRatio, ref remaidingWidth, ref remaidingHeight);

                    // Example: for 1920×1080 with both spans left at 1919 and 1079, x and y are 0.
                    double x = (captureSize.Width - 1 - remaidingWidth) / 2.0;
                    double y = (captureSize.Height - 1 - remaidingHeight) / 2.0;

                    int count = _destPts.Length;
                    uint[] frameBuffer = new uint[count];

                    uint stride = captureSize.Width;
                    for (int i = 0; i < count; i++) {
                        var dest = _destPts[i];
                        // Example in a 1920×1080 frame with x = y = 0: point (0.5, 0.25) gives
                        // realX = Round(959.5) = 960 and realY = Round(0.75 × 1079 = 809.25) =
                        // 809; Y is flipped, so 1 maps to the top row.
                        int realX = (int)Math.Round(x + dest.X * remaidingWidth);
                        int realY = (int)Math.Round(y + (1.0 - dest.Y) * remaidingHeight);

                        if (realX >= 0 && realX < captureSize.Width && realY >= 0 && realY < captureSize.Height) {
                            // Byte offset at 4 bytes per pixel: 4 × (809 × 1920 + 960) = 6 216 960
                            // for the example point.
                            frameBuffer[i] = (uint)(4 * (realY * stride + realX));
                        }
                        else {
                            frameBuffer[i] = uint.MaxValue;
                        }
                    }

                    // The table is replaced as a whole, and only once it is complete.
                    _frameBuffer = frameBuffer;
                    _currentFrameBufferValid = true;
                }
                else {
                    throw new NotImplementedException();
                }

            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Drops this instance's reference and invalidates the table but keeps _video set, so a
        /// later LiveDeviceAdded with the same identifier can match it and rebind.
        /// </summary>
        private void DevicesManagerOnLiveDeviceRemoved(object sender, ValueEventArgs<ILiveDevice> e) {
            lock (_syncRoot) {
                if (e.Value is ILiveVideoSourceCaptureDeviceInterface liveDevice && ReferenceEquals(liveDevice.RemoteVideoSourceDevice, _video)) {
                    UnreferenceVideoSource(_video);
                    _currentFrameBufferValid = false;
                }
            }
        }

        /// <summary>
        /// Matches the arriving device to the bound one by identifier, case-insensitively, and
        /// rebinds to whatever FindVideoDevice now resolves; if that is the same object as _video,
        /// BindVideoSource leaves everything as it is.
        /// </summary>
        private void DevicesManagerOnLiveDeviceAdded(object sender, ValueEventArgs<ILiveDevice> e) {
            if (e.Value is ILiveVideoSourceCaptureDeviceInterface liveDevice) {
                lock (_syncRoot) {
                    if (_video != null && string.Equals(liveDevice.Identifier, _video.Identifier, StringComparison.OrdinalIgnoreCase)) {
                        _currentFrameBufferValid = false;
                        var newDevice = FindVideoDevice(liveDevice.Identifier);
                        BindVideoSource(newDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Pauses each tracked device whose last Prepare was ten or more seconds ago and stops
        /// tracking it, so it is paused only once until Prepare marks it active again. Because
        /// every instance attaches this handler, it runs once per instance per tick against the
        /// same static map.
        /// </summary>
        private void _pauseWhenNotUsedTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            lock (_lastActive) {
                var now = DateTime.Now;
                var auxRemove = new List<IRemoteVideoSourceDevice>(_lastActive.Count);
                foreach (var lastActive in _lastActive) {
                    if (now - lastActive.Value >= TimeSpan.FromSeconds(10)) {
                        var device = lastActive.Key;
                        if (device != null) {
                            auxRemove.Add(device);

                            try {
                                device.Pause();
                            }
                            catch (Exception ex) {
                                _logger.Error("Exception caught trying to pause Source Video Device.", ex);
                            }
                        }
                    }
                }

                // Entries are removed after the loop because a Dictionary cannot be changed while
                // it is being enumerated.
                foreach (var toRemove in auxRemove) {
                    _lastActive.Remove(toRemove);
                }
            }
        }
        #endregion

        #region Live video source reopen
        /// <summary>
        /// Builds an unstarted worker task and a continuation that both carry this instance and the
        /// current cancellation token; the caller starts the task.
        /// </summary>
        private Task CreateCaptureResumeTask() {
            var state = new LiveVideoImageSourceResumeTaskState();
            state.Instance = this;
            state.CancelToken = _resumeModifierCancellationTokenSource.Token;
            var t = new Task<bool>(ResumeLiveVideoSourceWorkerFunc, state, state.CancelToken);
            t.ContinueWith(ResumeLiveVideoSourceResultFunc, state, state.CancelToken);
            return t;
        }
        private class LiveVideoImageSourceResumeTaskState {
            public CancellationToken CancelToken;
            public MediaLiveVideoStreamEffect Instance;
        }

        /// <summary>
        /// Returns true when there is nothing to resume (no device, already playing, or disabled);
        /// otherwise returns the result of Play, with any exception counted as false.
        /// </summary>
        private static bool ResumeLiveVideoSourceWorkerFunc(object state) {
            var s = state as LiveVideoImageSourceResumeTaskState;
            if (s.CancelToken.IsCancellationRequested) {
                s.CancelToken.ThrowIfCancellationRequested();
            }

            lock (s.Instance._syncRoot) {
                if (s.Instance._video != null && s.Instance._video.PlaybackState != VideoSourcePlaybackState.PlayingLive && s.Instance._video.PlaybackState != VideoSourcePlaybackState.Playing && s.Instance._video.Enabled) {
                    try {
                        _logger.Info("Resuming live stream for " + s.Instance._video.Name + ".");
                        return s.Instance._video.Play();
                    }
                    catch (Exception) {
                        return false;
                    }
                }
            }
            return true;
        }

        private static void ResumeLiveVideoSourceResultFunc(Task<bool> t, object taskState) {
            var state = taskState as LiveVideoImageSourceResumeTaskState;
            // On failure, waits the retry delay, toggles Enabled off and on, and calls Play once
            // more; there is no further retry after this.
            if (!t.Result) {
                _logger.Warn(String.Format("Connection reestablishment for to live stream failed. Delay retry with {0}.", CONNECTION_REESTABLISH_DELAY));
                Task.Delay(CONNECTION_REESTABLISH_DELAY * 1000, state.CancelToken).Wait(state.CancelToken);

                if (!state.CancelToken.IsCancellationRequested) {
                    lock (state.Instance._syncRoot) {
                        try {
                            if (state.Instance._video != null && state.Instance._video.Enabled) {
                                _logger.Info("Resuming live stream for " + state.Instance._video.Name + ".");
                                state.Instance._video.Enabled = false;
                                state.Instance._video.Enabled = true;
                                state.Instance._video.Play();
                            }
                        }
                        catch (Exception ex) {
                            _logger.Error("Resuming the live stream failed.", ex);
                        }
                    }
                }
            }
            // Clearing the flag lets the next Prepare start another resume if the device is still
            // not playing.
            state.Instance._captureFrameIsReset = false;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Filter used by FindVideoDevice: keeps the devices whose type the interface set reports
        /// as supported.
        /// </summary>
        private bool IsVideoSourceCaptureDevice(IManagedDevice x) {
            return _videoSourceInterfaceTypes.IsSupportedType(x.DeviceType);
        }

        #endregion

    }
}
