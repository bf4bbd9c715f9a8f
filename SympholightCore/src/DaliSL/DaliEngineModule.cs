/*
 * Keeps per-device DALI colors for ballast and input channels in buffers that follow the channel
 * spec managers' lists, and copies them into the render stage's channel values. ARGB values come
 * from external DALI line engines' property events or from SetExternalArgbValue, chosen by
 * ArgbSource, and both paths go through SetArgbBallast. Each kind has a Main array plus two
 * alternating buffers. Writers fill Main and the inactive buffer; when _newValuesArrived is set,
 * UpdateStage flips which buffer is active and then copies the active one out. ChannelsChanged
 * events resize the buffers only after Initialize has subscribed to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Dali;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.OldRenderEngine.Dali.Engine;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Contracts.Internal.Engine;

namespace SympholightCore.DaliSL
{
    /// <summary>
    /// Engine module that contributes no stage detail of its own; its only per-stage work is
    /// UpdateStage writing into the DALI channel managers' details.
    /// </summary>
    public sealed class DaliEngineModule : EngineModule
    {
        /// <summary>
        /// Held between BeginStateDetailInit and EndStateDetailInit; no other member locks it.
        /// </summary>
        private readonly object _access = new object();

        /// <summary>
        /// Used by SetArgbBallast to resolve a device function to its ballast or input channel
        /// index; they end up holding the output pipeline's managers.
        /// </summary>
        private readonly LiveModelChannelsManager<DaliColor> _liveModelChannelsManagerBallasts;
        private readonly LiveModelChannelsManager<DaliColor> _liveModelChannelsManagerInputs;
        private readonly ISystemModel _systemModel;
        private readonly ChannelSpecsManager _daliBallastChannelSpecsManager;
        private readonly ChannelSpecsManager _daliInputChannelSpecsManager;

        /// <summary>
        /// Guards the buffer arrays, their lengths, _bufferOneIsActive and the flip; AddDaliDevices
        /// and RemoveDaliDevices build new arrays outside it and swap them in under it.
        /// </summary>
        private readonly object _lockObject;
        private readonly object _enabledAccess = new object();

        /// <summary>
        /// Device ID to channel index maps kept by AddDaliDevices and RemoveDaliDevices;
        /// SetArgbBallast takes its indices from the live-model managers instead.
        /// </summary>
        private readonly Dictionary<Guid, int> _ballastIndices;
        private readonly Dictionary<Guid, int> _inputIndices;

        /// <summary>
        /// Last ARGB value per device ID reported by a line engine, kept whatever ArgbSource is so
        /// PreviewLiveValues can replay it; guarded by _liveValuesCacheLock.
        /// </summary>
        private readonly Dictionary<Guid, uint> _liveValues = new Dictionary<Guid, uint>();
        private readonly ReaderWriterLockSlim _liveValuesCacheLock;

        /// <summary>
        /// Set only in the constructor; UpdateStage picks the setup or output pair, while
        /// SetArgbBallast always checks buffer lengths against the output pair's Count.
        /// </summary>
        private volatile DaliBallastChannelsManager _outputBallastChannelsManager;
        private volatile DaliInputChannelsManager _outputInputChannelsManager;
        private volatile DaliBallastChannelsManager _setupBallastChannelsManager;
        private volatile DaliInputChannelsManager _setupInputChannelsManager;
        private ExternalDaliManager _daliManager;

        /// <summary>
        /// Main is the full current color set; One and Two alternate, one being read by UpdateStage
        /// (active) while writers update the other. Length is the channel count the arrays were
        /// sized for; IsDirty means the inactive buffer must be refreshed from Main before the next
        /// write.
        /// </summary>
        private DaliColor[] _bufferBallastMain;
        private DaliColor[] _bufferBallastOne;
        private DaliColor[] _bufferBallastTwo;
        private int _bufferBallastLength;
        private bool _bufferBallastIsDirty;

        private DaliColor[] _bufferInputMain;
        private DaliColor[] _bufferInputOne;
        private DaliColor[] _bufferInputTwo;
        private int _bufferInputLength;
        private bool _bufferInputIsDirty;

        /// <summary>
        /// True while UpdateStage reads the One buffers and writers fill the Two buffers; it is
        /// flipped only in UpdateStage.
        /// </summary>
        private bool _bufferOneIsActive;
        /// <summary>
        /// Asks UpdateStage to flip buffers on its next call; set by color writes, additions,
        /// removals and device creation, cleared by the flip or by a Clear.
        /// </summary>
        private bool _newValuesArrived;

        /// <summary>
        /// 0=Set by external DALI line engine
        /// 1=Set by dll interface
        /// </summary>
        public ArgbValueSource ArgbSource;

        private volatile bool _enabled = true;

        /// <summary>
        /// Both pipelines must contain a DaliBallastChannelsManager and a DaliInputChannelsManager,
        /// otherwise ExtractPipeline throws InvalidOperationException. All buffers start empty with
        /// One active, so nothing is copied to the stage until channels are added.
        /// </summary>
        public DaliEngineModule(ContentRenderPipeline setupPipeline, ContentRenderPipeline outputPipeline, ISystemModel systemModel, ChannelSpecsManager daliBallastChannelSpecsManager, ChannelSpecsManager daliInputChannelSpecsManager)
            : base("DALI Engine Module")
        {
            _liveValuesCacheLock = new ReaderWriterLockSlim();
            ArgbSource = ArgbValueSource.SetByLineEngine;

            _bufferBallastMain = new DaliColor[0];
            _bufferBallastOne = new DaliColor[0];
            _bufferBallastTwo = new DaliColor[0];
            _bufferBallastIsDirty = false;
            _bufferBallastLength = 0;
            _bufferInputMain = new DaliColor[0];
            _bufferInputOne = new DaliColor[0];
            _bufferInputTwo = new DaliColor[0];
            _bufferInputIsDirty = false;
            _bufferInputLength = 0;
            _bufferOneIsActive = true;
            _newValuesArrived = false;

            _ballastIndices = new Dictionary<Guid, int>();
            _inputIndices = new Dictionary<Guid, int>();

            _lockObject = new object();

            _systemModel = systemModel;
            _daliBallastChannelSpecsManager = daliBallastChannelSpecsManager;
            _daliInputChannelSpecsManager = daliInputChannelSpecsManager;

            _liveModelChannelsManagerBallasts = outputPipeline.GetLiveModelChannelsManager<DaliColor>(DaliBallastFuncSpec.Class);
            _liveModelChannelsManagerInputs = outputPipeline.GetLiveModelChannelsManager<DaliColor>(DaliOsmInputFuncSpec.Class);

            DaliBallastChannelsManager newSetupBallast;
            DaliInputChannelsManager newSetupInput;
            // The output pipeline is extracted after the setup pipeline, so the live-model manager
            // fields end up holding the output pipeline's managers.
            ExtractPipeline(setupPipeline, out _liveModelChannelsManagerBallasts, out _liveModelChannelsManagerInputs, out newSetupBallast, out newSetupInput);
            _setupBallastChannelsManager = newSetupBallast;
            _setupInputChannelsManager = newSetupInput;

            DaliBallastChannelsManager newOutputBallast;
            DaliInputChannelsManager newOutputInput;

            ExtractPipeline(outputPipeline, out _liveModelChannelsManagerBallasts, out _liveModelChannelsManagerInputs, out newOutputBallast, out newOutputInput);
            _outputBallastChannelsManager = newOutputBallast;
            _outputInputChannelsManager = newOutputInput;

            // Device creation only requests a buffer flip on the next UpdateStage.
            _systemModel.DevicesCreated += SystemModelOnDevicesCreated;
        }

        private void SystemModelOnDevicesCreated(object sender, SystemDeviceEventArgs e)
        {
            _newValuesArrived = true;
        }

        /// <summary>
        /// Selects which pair of channel managers' details UpdateStage fills; the length check in
        /// SetArgbBallast uses the output pair regardless of this setting.
        /// </summary>
        public bool UseSetupPipeline { get; set; }

        public ExternalDaliManager ExternalDaliManager
        {
            get { return _daliManager; }
            // Unhooks the previous manager's line events, then subscribes every line engine the
            // new manager already lists before listening for lines added or removed later.
            set
            {
                if (_daliManager != null)
                {
                    _daliManager.DaliLineAdded -= HandleDaliManagerDaliLineAdded;
                    _daliManager.DaliLineRemoved -= HandleDaliManagerDaliLineRemoved;
                }

                _daliManager = value;

                if (_daliManager != null)
                {
                    RegisterDaliLines();
                    _daliManager.DaliLineAdded += HandleDaliManagerDaliLineAdded;
                    _daliManager.DaliLineRemoved += HandleDaliManagerDaliLineRemoved;
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            // Writes under _enabledAccess only when the value actually changes, and raises
            // EnabledChanged after leaving the lock so handlers run without it held.
            set
            {
                if (_enabled != value)
                {
                    lock (_enabledAccess)
                    {
                        _enabled = value;
                    }

                    var d = EnabledChanged;

                    d?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler EnabledChanged;

        /// <summary>
        /// Monitor.Enter and Monitor.Exit are thread-affine, so EndStateDetailInit must run on the
        /// thread that called BeginStateDetailInit, once per Begin.
        /// </summary>
        public override void BeginStateDetailInit()
        {
            Monitor.Enter(_access);
        }

        public override void EndStateDetailInit()
        {
            Monitor.Exit(_access);
        }

        /// <summary>
        /// Fills the selected managers' stage details from the active buffers. Example: with One
        /// active, a color write lands in Two and sets _newValuesArrived; the next call flips to
        /// Two and copies it out.
        /// </summary>
        public override void UpdateStage(IStageState state)
        {
            var setupBallasts = UseSetupPipeline ? _setupBallastChannelsManager : _outputBallastChannelsManager;
            var setupInputs = UseSetupPipeline ? _setupInputChannelsManager : _outputInputChannelsManager;

            // Details are looked up by the managers' keys; a missing detail, or one of another
            // type, gives null and that kind is skipped.
            var ballasts = state.FindDetail(setupBallasts.Key) as ChannelsValues<DaliColor>;
            var inputs = state.FindDetail(setupInputs.Key) as ChannelsValues<DaliColor>;

            // Work continues if at least one kind has a detail and a nonzero buffer length equal
            // to that detail's value count.
            if ((ballasts == null || _bufferBallastLength == 0 || _bufferBallastLength != ballasts.Values.Length) &&
                (inputs == null || _bufferInputLength == 0 || _bufferInputLength != inputs.Values.Length))
            {
                // We neither have data to render, nor a buffer to render to...
                return;
            }

            lock (_lockObject)
            {
                // The flip makes the buffer writers just filled active; marking both kinds dirty
                // makes the next SetArgbBallast copy Main into the newly inactive buffer before
                // writing to it.
                if (_newValuesArrived)
                {
                    _bufferOneIsActive = !_bufferOneIsActive;
                    _newValuesArrived = false;

                    _bufferBallastIsDirty = true;
                    _bufferInputIsDirty = true;
                }

                if (ballasts != null)
                {
                    DaliColor[] buffer = _bufferBallastOne;
                    if (!_bufferOneIsActive)
                    {
                        buffer = _bufferBallastTwo;
                    }

                    // On a length mismatch, for example after a resize whose new buffer is not
                    // active yet, the stage values for this kind stay as they were.
                    if (buffer.Length == ballasts.Values.Length)
                    {
                        Array.Copy(buffer, ballasts.Values, buffer.Length);
                    }
                }

                if (inputs != null)
                {
                    DaliColor[] buffer = _bufferInputOne;
                    if (!_bufferOneIsActive)
                    {
                        buffer = _bufferInputTwo;
                    }

                    if (buffer.Length == inputs.Values.Length)
                    {
                        Array.Copy(buffer, inputs.Values, buffer.Length);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Returns null because this module reads details owned by the channel managers and adds
        /// none of its own.
        /// </summary>
        public override IStageStateDetail CreateStageStateDetail()
        {
            return null;
        }

        /// <summary>
        /// The buffers follow channel list changes only between Initialize and Deinitialize.
        /// </summary>
        public override void Initialize()
        {
            _daliBallastChannelSpecsManager.ChannelsChanged += HandleDaliBallastChannelSpecsManagerChannelsChanged;
            _daliInputChannelSpecsManager.ChannelsChanged += HandleDaliInputChannelSpecsManagerChannelsChanged;
        }

        public override void Deinitialize()
        {
            _daliBallastChannelSpecsManager.ChannelsChanged -= HandleDaliBallastChannelSpecsManagerChannelsChanged;
            _daliInputChannelSpecsManager.ChannelsChanged -= HandleDaliInputChannelSpecsManagerChannelsChanged;
        }

        public override void InitStageStateDetail(IStageState state)
        {
        }

        public override void RenderOutput(IStageState state)
        {
        }

        public override void DispatchOutput(long outputTime, IStageState state)
        {
        }

        /// <summary>
        /// Resets all three ballast buffers to lights off (A is 1, the other fields keep their
        /// defaults) under the lock, then replays every cached line-engine value through
        /// SetArgbBallast. Input buffers are not reset.
        /// </summary>
        public void PreviewLiveValues()
        {
            lock (_lockObject)
            {
                var lightOffColor = new DaliColor {A = 1.0f};

                // Set all values to black
                for (int i = 0; i < _bufferBallastMain.Length; ++i)
                {
                    _bufferBallastMain[i] = lightOffColor;
                }

                for (int i = 0; i < _bufferBallastTwo.Length; ++i)
                {
                    _bufferBallastTwo[i] = lightOffColor;
                }

                for (int i = 0; i < _bufferBallastOne.Length; ++i)
                {
                    _bufferBallastOne[i] = lightOffColor;
                }
            }

            // The cache is snapshotted under the read lock and replayed outside it, because
            // SetArgbBallast may take the write lock to drop a device, and ReaderWriterLockSlim
            // with the default recursion policy throws when a read-lock holder asks for the write
            // lock.
            KeyValuePair<Guid, uint>[] liveValuesCopy;
            _liveValuesCacheLock.EnterReadLock();
            try
            {
                liveValuesCopy = _liveValues.ToArray();
            }
            finally
            {
                _liveValuesCacheLock.ExitReadLock();
            }

            // The replay ignores ArgbSource; a value is still dropped when the length check in
            // SetArgbBallast fails.
            foreach (var color in liveValuesCopy)
            {
                SetArgbBallast(color.Key, color.Value);
            }
        }

        /// <summary>
        /// Applies the value only when ArgbSource is SetByExternalSource; these values are not
        /// stored in _liveValues, so PreviewLiveValues cannot replay them.
        /// </summary>
        internal void SetExternalArgbValue(Guid deviceId, uint value)
        {
            if (ArgbSource != ArgbValueSource.SetByExternalSource)
                return;

            SetArgbBallast(deviceId, value);
        }

        /// <summary>
        /// Takes the first DaliBallastChannelsManager and the first DaliInputChannelsManager in the
        /// pipeline's list, stopping once both are found, and throws InvalidOperationException if
        /// either is absent.
        /// </summary>
        private static void ExtractPipeline(ContentRenderPipeline pipeline, out LiveModelChannelsManager<DaliColor> liveModelChannelsManagerBallasts, out LiveModelChannelsManager<DaliColor> liveModelChannelsManagerInputs, out DaliBallastChannelsManager ballastChannelsManager, out DaliInputChannelsManager inputChannelsManager)
        {
            var managers = pipeline.ChannelsManagers;

            liveModelChannelsManagerBallasts = pipeline.GetLiveModelChannelsManager<DaliColor>(DaliBallastFuncSpec.Class);
            liveModelChannelsManagerInputs = pipeline.GetLiveModelChannelsManager<DaliColor>(DaliOsmInputFuncSpec.Class);

            ballastChannelsManager = null;
            inputChannelsManager = null;

            for (int i = 0; i < managers.Count; ++i)
            {
                var manager = managers[i];
                if (ballastChannelsManager == null)
                    ballastChannelsManager = manager as DaliBallastChannelsManager;
                if (inputChannelsManager == null)
                    inputChannelsManager = manager as DaliInputChannelsManager;
                if (ballastChannelsManager != null && inputChannelsManager != null)
                    break;
            }

            if (ballastChannelsManager == null) throw new InvalidOperationException("ChannelsManager doesn't contain a DaliBallastChannelsManager");
            if (inputChannelsManager == null) throw new InvalidOperationException("ChannelsManager doesn't contain a DaliInputChannelsManager");
        }

        /// <summary>
        /// Shrinks a kind's buffers by one slot per removed function, closing gaps in a copy of
        /// Main and lowering the mapped indices behind each removed slot. Example: A0 B1 C2 D3 with
        /// B removed gives newLength 3; C and D shift left, C maps to 1 and D to 2, and Main
        /// becomes [A,C,D].
        /// </summary>
        private void RemoveDaliDevices(IList<IDeviceFunction> daliFunctions, Dictionary<Guid, int> lookupDictionary, ref int bufferLength, ref bool bufferIsDirty, ref DaliColor[] bufferMain, ref DaliColor[] bufferOne, ref DaliColor[] bufferTwo)
        {
            if (daliFunctions.Count <= 0)
                return;

            int newLength = bufferLength - daliFunctions.Count;

            DaliColor[] newArray = new DaliColor[newLength];
            DaliColor[] shiftedMain = (DaliColor[])bufferMain.Clone();

            for (int i = 0; i < daliFunctions.Count; ++i)
            {
                Guid id = daliFunctions[i].BusInterface.Device.ID;
                int index;
                var isValid = lookupDictionary.TryGetValue(id, out index);
                lookupDictionary.Remove(id);
                // bufferLength is lowered for each item, even an ID missing from the map, so each
                // shift stops at the current end; newLength was fixed before the loop.
                bufferLength--;
                bufferIsDirty = true;

                if (!isValid)
                    continue;

                // shiftedMain keeps the old length, so j + 1 stays in range while j runs up to the
                // shrunk length.
                for (int j = index; j < bufferLength; ++j)
                {
                    shiftedMain[j] = shiftedMain[j + 1];
                }

                // Update indices
                foreach (var guid in lookupDictionary.Keys.ToList())
                {
                    if (lookupDictionary[guid] >= index)
                    {
                        lookupDictionary[guid] -= 1;
                    }
                }
            }

            // The gaps are closed in shiftedMain; its first newLength slots become the new Main.
            Array.Copy(shiftedMain, newArray, newLength);

            var newBuffer = new DaliColor[newLength];
            Array.Copy(newArray, newBuffer, newLength);

            // Main and the inactive buffer get the new size; the active buffer keeps the old size
            // until the next flip, and UpdateStage copies it only while its length matches the
            // stage values.
            lock (_lockObject)
            {
                bufferMain = newArray;
                bufferLength = newLength;

                if (_bufferOneIsActive)
                {
                    bufferTwo = newBuffer;
                }
                else
                {
                    bufferOne = newBuffer;
                }
            }

            return;
        }

        /// <summary>
        /// Grows a kind's buffers by one slot per added function, inserting a lights-off color at
        /// each function's channel index from the spec manager and raising mapped indices at or
        /// after it. Example: with Main [A,B] and X added at index 1, newArray [A,B,0] becomes
        /// [A,off,B]; B's index goes from 1 to 2 and X maps to 1.
        /// </summary>
        private void AddDaliDevices(IList<IDeviceFunction> daliFunctions, ChannelSpecsManager channelSpecsManager, Dictionary<Guid, int> indexLookup, ref int bufferLength, ref DaliColor[] bufferMain, ref DaliColor[] bufferOne, ref DaliColor[] bufferTwo)
        {
            if (daliFunctions.Count <= 0)
                return;

            int newLength = bufferLength + daliFunctions.Count;
            int oldLength = bufferLength;

            DaliColor[] newArray = new DaliColor[newLength];
            // Only the old prefix is copied, so the new tail slots start at their default values
            // until shifts or inserts fill them.
            if (oldLength > 0 && newLength > 0)
            {
                Array.Copy(bufferMain, newArray, oldLength);
            }

            for (int i = 0; i < daliFunctions.Count; ++i)
            {
                var daliFunction = daliFunctions[i];
                // Functions whose device type has no LayoutDescriptor are skipped and not mapped,
                // although newLength already counts them.
                if (daliFunction.BusInterface.Device.Type.LayoutDescriptor == null)
                    continue;
                int index = channelSpecsManager.GetChannelIndex(daliFunction);
                if (index >= 0)
                {
                    // Shift indices to the right
                    for (int j = newLength - 1; j > 0; --j)
                    {
                        if (j > index)
                        {
                            newArray[j] = newArray[j - 1];
                        }
                    }

                    newArray[index] = new DaliColor { A = 1f, R = 0f, G = 0f, B = 0f };
                }

                // Update indices
                foreach (var guid in indexLookup.Keys.ToList())
                {
                    int ballastIndex = indexLookup[guid];
                    if (ballastIndex >= index)
                    {
                        indexLookup[guid] = ballastIndex + 1;
                    }
                }

                // Dictionary.Add throws ArgumentException if the device ID is already mapped.
                indexLookup.Add(daliFunction.BusInterface.Device.ID, index);
            }

            var newBuffer = new DaliColor[newLength];
            Array.Copy(newArray, newBuffer, newLength);

            lock (_lockObject)
            {
                bufferMain = newArray;
                bufferLength = newLength;

                if (_bufferOneIsActive)
                {
                    bufferTwo = newBuffer;
                }
                else
                {
                    bufferOne = newBuffer;
                }
            }

            // Requests a flip so that UpdateStage moves to the resized buffer.
            _newValuesArrived = true;
        }

        /// <summary>
        /// Subscribes to the property events of every line the manager already holds.
        /// </summary>
        private void RegisterDaliLines()
        {
            foreach (var kvp in _daliManager.ExternalLines)
            {
                RegisterDaliLine(kvp.Value.LineEngine);
            }
        }

        private void HandleDaliManagerDaliLineAdded(object sender, ExternalDaliLineEngineEventArgs e)
        {
            RegisterDaliLine(e.ExternalLineEngine.LineEngine);
        }

        private void HandleDaliManagerDaliLineRemoved(object sender, ExternalDaliLineEngineEventArgs e)
        {
            UnregisterDaliLine(e.ExternalLineEngine.LineEngine);
        }

        private void RegisterDaliLine(IDaliLineEngine lineEngine)
        {
            lineEngine.DevicePropertyChanged += HandleLineEngineDevicePropertyChanged;
        }

        private void UnregisterDaliLine(IDaliLineEngine lineEngine)
        {
            lineEngine.DevicePropertyChanged -= HandleLineEngineDevicePropertyChanged;
        }

        /// <summary>
        /// Accepts only modified ARGB visualization values with a non-null UInt payload. It caches
        /// each accepted value by device ID and applies it at once only when ArgbSource is
        /// SetByLineEngine.
        /// </summary>
        private void HandleLineEngineDevicePropertyChanged(object sender, DaliDevicePropertyEventArgs e)
        {
            if (e.EventType != DaliDevicePropertyEventArgs.PropertyEventType.ValueModified ||
                e.BasePropertyId != DaliDevicePropertyIds.PropIdArgbVisualization)
                return;

            if (e.Value == null)
                return;

            if (e.ValueType != DaliDevicePropertyEventArgs.PropertyValueType.UInt)
                return;

            _liveValuesCacheLock.EnterWriteLock();
            try
            {
                // Unboxing throws InvalidCastException if Value is not a boxed uint; the catch
                // drops the event, and finally still releases the write lock.
                _liveValues[e.DeviceId] = (uint)e.Value;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                _liveValuesCacheLock.ExitWriteLock();
            }

            if (ArgbSource != ArgbValueSource.SetByLineEngine)
                return;

            SetArgbBallast(e.DeviceId, (uint)e.Value);
        }

        /// <summary>
        /// Writes one device's color into Main and the inactive buffer of the kind that owns it.
        /// Nothing happens for Guid.Empty, or while either kind's buffer length differs from the
        /// output managers' Count, so values arriving while the buffers are out of step with the
        /// channel lists are dropped.
        /// </summary>
        private void SetArgbBallast(Guid deviceId, uint value)
        {
            if (deviceId == Guid.Empty)
                return;

            if (_bufferBallastLength != _outputBallastChannelsManager.Count || _bufferInputLength != _outputInputChannelsManager.Count)
                return;

            // Copy the new buffer into the old one...
            UpdateOldBuffer(ref _bufferBallastIsDirty, ref _bufferBallastMain, ref _bufferBallastOne, ref _bufferBallastTwo, _bufferBallastLength);

            UpdateOldBuffer(ref _bufferInputIsDirty, ref _bufferInputMain, ref _bufferInputOne, ref _bufferInputTwo, _bufferInputLength);

            var device = FindDeviceFunction(deviceId);
            var ballastIndex = _liveModelChannelsManagerBallasts.GetChannelIndex(device);
            var inputIndex = _liveModelChannelsManagerInputs.GetChannelIndex(device);
            // A device that neither live-model manager maps to a channel is removed from the
            // cache, so later replays skip it.
            if (ballastIndex < 0 && inputIndex < 0)
            {
                _liveValuesCacheLock.EnterWriteLock();
                _liveValues.Remove(deviceId);
                _liveValuesCacheLock.ExitWriteLock();
                return;
            }

            // Alpha is discarded and A is forced to 1; each channel byte scales to the range 0..1,
            // for example 255 becomes 1.0 and 51 becomes 0.2.
            DaliGeneric.UIntToArgb(value, out byte _, out byte r, out byte g, out byte b);
            const float scalingFactor = 1f / 255f;
            DaliColor daliColor = new DaliColor { A = 1f, R = r * scalingFactor, G = g * scalingFactor, B = b * scalingFactor };
            lock (_lockObject)
            {
                _newValuesArrived = true;

                // The ballast index wins, so a device with both indices only updates the ballast
                // buffers; each write is bounds-checked against its target array.
                if (ballastIndex >= 0)
                {
                    if (ballastIndex < _bufferBallastMain.Length)
                    {
                        _bufferBallastMain[ballastIndex] = daliColor;
                    }

                    if (_bufferOneIsActive)
                    {
                        if (ballastIndex < _bufferBallastTwo.Length)
                        {
                            _bufferBallastTwo[ballastIndex] = daliColor;
                        }
                    }
                    else
                    {
                        if (ballastIndex < _bufferBallastOne.Length)
                        {
                            _bufferBallastOne[ballastIndex] = daliColor;
                        }
                    }
                }
                else if (inputIndex >= 0)
                {
                    if (inputIndex < _bufferInputMain.Length)
                    {
                        _bufferInputMain[inputIndex] = daliColor;
                    }

                    if (_bufferOneIsActive)
                    {
                        if (inputIndex < _bufferInputTwo.Length)
                        {
                            _bufferInputTwo[inputIndex] = daliColor;
                        }
                    }
                    else
                    {
                        if (inputIndex < _bufferInputOne.Length)
                        {
                            _bufferInputOne[inputIndex] = daliColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Under _lockObject, when the kind is dirty, this copies Main into the inactive buffer and
        /// reallocates that buffer first if its length differs from targetLength.
        /// </summary>
        private void UpdateOldBuffer(ref bool isDirty, ref DaliColor[] bufferMain, ref DaliColor[] bufferOne,
            ref DaliColor[] bufferTwo, int targetLength)
        {
            lock (_lockObject)
            {
                if (isDirty)
                {
                    // The inactive buffer is Two while One is active, and One otherwise.
                    var oldLength = _bufferOneIsActive ? bufferTwo.Length : bufferOne.Length;

                    if (oldLength != targetLength)
                    {
                        if (_bufferOneIsActive)
                        {
                            bufferTwo = new DaliColor[targetLength];
                        }
                        else
                        {
                            bufferOne = new DaliColor[targetLength];
                        }
                    }

                    // Array.Copy throws ArgumentException if Main is shorter than targetLength;
                    // SetArgbBallast calls this only when targetLength equals the kind's buffer
                    // length, which AddDaliDevices and RemoveDaliDevices set to Main's length.
                    Array.Copy(bufferMain, _bufferOneIsActive ? bufferTwo : bufferOne, targetLength);
                    isDirty = false;
                }
            }
        }

        /// <summary>
        /// Resolves a device ID to its function only when the device has exactly one DALI line
        /// input bus and that bus has exactly one function; otherwise it returns null.
        /// </summary>
        private IDeviceFunction FindDeviceFunction(Guid deviceId)
        {
            return FindDeviceFunction(_systemModel.GetDevice(deviceId));
        }

        private static IDeviceFunction FindDeviceFunction(ISystemDevice device)
        {
            var inputBusses = device?.GetInterfaces(Torverex.Devices.Interfaces.Dali.Topology.DaliLineInputBusInterface.Type);

            if (inputBusses == null || inputBusses.Count != 1) return null;

            return FindDeviceFunction(inputBusses[0]);
        }

        private static IDeviceFunction FindDeviceFunction(IBusInterface bus)
        {
            var functions = bus.Functions;
            if (functions == null || functions.Count != 1) return null;
            return functions[0];
        }

        /// <summary>
        /// Keeps the ballast buffers in step with the ballast channel list; any action other than
        /// Add, Remove or Clear throws ArgumentOutOfRangeException.
        /// </summary>
        private void HandleDaliBallastChannelSpecsManagerChannelsChanged(object sender, Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IDeviceFunction> e)
        {
            switch (e.Action)
            {
                case Torverex.Contracts.Internal.EventArgs.ListAction.Add:
                    AddDaliDevices(e.NewItems, _daliBallastChannelSpecsManager, _ballastIndices, ref _bufferBallastLength, ref _bufferBallastMain, ref _bufferBallastOne, ref _bufferBallastTwo);
                    break;
                case Torverex.Contracts.Internal.EventArgs.ListAction.Remove:
                    RemoveDaliDevices(e.OldItems, _ballastIndices, ref _bufferBallastLength, ref _bufferBallastIsDirty, ref _bufferBallastMain, ref _bufferBallastOne, ref _bufferBallastTwo);
                    // RemoveDaliDevices does not request a flip itself, so the handler sets the
                    // flag here.
                    _newValuesArrived = true;
                    break;
                case Torverex.Contracts.Internal.EventArgs.ListAction.Clear:
                    // Clear empties every ballast buffer and resets the shared _newValuesArrived,
                    // which also cancels a flip pending for the input kind.
                    _ballastIndices?.Clear();
                    _bufferBallastMain = new DaliColor[0];
                    _bufferBallastOne = new DaliColor[0];
                    _bufferBallastTwo = new DaliColor[0];
                    _bufferBallastLength = 0;
                    _bufferBallastIsDirty = false;
                    _newValuesArrived = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Handles the input channel list the same way the ballast handler handles the ballast
        /// list, using the input buffers and _inputIndices.
        /// </summary>
        private void HandleDaliInputChannelSpecsManagerChannelsChanged(object sender, Torverex.Contracts.Internal.EventArgs.ListChangedEventArgs<IDeviceFunction> e)
        {
            switch (e.Action)
            {
                case Torverex.Contracts.Internal.EventArgs.ListAction.Add:
                    AddDaliDevices(e.NewItems, _daliInputChannelSpecsManager, _inputIndices, ref _bufferInputLength, ref _bufferInputMain, ref _bufferInputOne, ref _bufferInputTwo);
                    break;
                case Torverex.Contracts.Internal.EventArgs.ListAction.Remove:
                    RemoveDaliDevices(e.OldItems, _inputIndices, ref _bufferInputLength, ref _bufferInputIsDirty, ref _bufferInputMain, ref _bufferInputOne, ref _bufferInputTwo);
                    _newValuesArrived = true;
                    break;
                case Torverex.Contracts.Internal.EventArgs.ListAction.Clear:
                    _inputIndices?.Clear();
                    _bufferInputMain = new DaliColor[0];
                    _bufferInputOne = new DaliColor[0];
                    _bufferInputTwo = new DaliColor[0];
                    _bufferInputLength = 0;
                    _bufferInputIsDirty = false;
                    _newValuesArrived = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// SetByLineEngine applies values from DevicePropertyChanged, while SetByExternalSource
        /// applies only SetExternalArgbValue; line-engine values are cached in either mode.
        /// </summary>
        public enum ArgbValueSource
        {
            SetByLineEngine,
            SetByExternalSource
        }
    }
}
