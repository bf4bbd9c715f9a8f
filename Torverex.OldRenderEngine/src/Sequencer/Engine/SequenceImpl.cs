using System;
using System.Collections.Generic;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    /// <summary>
    /// Runtime sequence. Play registers it with its <see cref="Sequencer"/>, which calls
    /// <see cref="RenderLayer"/> once per frame; the layer advances the position from the stage
    /// output time (microseconds, as the time properties of the model), renders the items that
    /// cover that position and loops, finishes or completes at the end of the sequence.
    /// Transport calls only set flags; the position is taken up on the next frame. A change of cue
    /// fades as the cue left and the sequence set it (see <see cref="CreateCueFade"/>), a cue's play
    /// mode acts at its end, Play fades the sequence in over its SequenceFadeInTime and Stop fades it
    /// out over its SequenceFadeOutTime.
    /// </summary>
    public sealed class SequenceImpl : RuntimeContentObject, ISequence
    {
        #region Fields

        private readonly object _sync = new object();

        private bool _isActive;
        private bool _isPaused;
        private bool _isStopping;
        private bool _isFinishing;

        /// <summary>Output time at which position 0 was passed; -1 until the next frame sets it.</summary>
        private long _startTime = -1;
        private long _position;
        private int _currentCueIndex;

        /// <summary>Position of the last rendered frame; -1 until a frame was rendered since Play.</summary>
        private long _renderedPosition = -1;

        /// <summary>Whether the sequence is still fading in after Play started it.</summary>
        private bool _isFadingIn;

        /// <summary>Output time of the first frame after Play started the sequence; -1 until that frame.</summary>
        private long _fadeInStartTime = -1;

        /// <summary>Output time of the first frame after Stop began the fade-out; -1 until that frame.</summary>
        private long _stopStartTime = -1;
        private long _stopFadeOutTime;
        private SequenceFadeMode _stopFadeMode;

        /// <summary>The cue fade running since the last change of cue; null when none runs.</summary>
        private CueFade _cueFade;

        // The sequence's cue fade settings are design-time only and read once from the spec.
        private long _cueFadeInTime;
        private long _cueFadeOutTime;
        private SequenceFadeMode _cueFadeMode;
        private SequenceFadeMode _cueSkipFadeMode;

        #endregion

        #region Construction

        public SequenceImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, Sequence.Type, id, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// Reads the sequence's cue fade settings (the fade times of cues that use the sequence fade
        /// times, the fade modes their MatchSequence modes follow).
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);

            _cueFadeInTime = spec.GetPropertyValue(Sequence.PropertyCueFadeInTime);
            _cueFadeOutTime = spec.GetPropertyValue(Sequence.PropertyCueFadeOutTime);
            _cueFadeMode = spec.GetPropertyValue(Sequence.PropertyCueFadeMode);
            _cueSkipFadeMode = spec.GetPropertyValue(Sequence.PropertyCueSkipFadeMode);
        }

        #endregion

        #region Events

        /// <summary>Raised when the sequence starts playing.</summary>
        public event EventHandler Started;

        /// <summary>Raised when the sequence is stopped, by Stop or on completion.</summary>
        public event EventHandler Stopped;

        /// <summary>Raised when the sequence is paused.</summary>
        public event EventHandler Paused;

        /// <summary>Raised when a paused sequence resumes.</summary>
        public event EventHandler Resumed;

        /// <summary>Raised when the sequence reached its end without looping.</summary>
        public event EventHandler Completed;

        /// <summary>Raised when the current cue changes; the value is the 0-based index of the new cue.</summary>
        public event EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<int>> CueChanged;

        /// <summary>Raised when the playback passes the end of a cue.</summary>
        public event EventHandler CueCompleted;

        #endregion

        #region Properties

        /// <summary>Gets or sets the sequencer that renders this sequence.</summary>
        public Sequencer Sequencer { get; set; }

        public int Priority
        {
            get { return this.GetPropertyValue(Sequence.PropertyPriority); }
            set { this.SetPropertyValue(Sequence.PropertyPriority, value); }
        }

        /// <summary>Gets or sets the position in microseconds at which Play starts a stopped sequence.</summary>
        public long StartPosition
        {
            get { return this.GetPropertyValue(Sequence.PropertyPlayerStartOffset); }
            set { this.SetPropertyValue(Sequence.PropertyPlayerStartOffset, value); }
        }

        /// <summary>Gets the id of the mutex group (the exclude collection); 0 is none.</summary>
        public int MutexId => this.GetPropertyValue(Sequence.PropertyExcludeCollection);

        /// <summary>Gets whether the sequence blends its layer with its own opacity.</summary>
        public bool DoSequenceBlending => this.GetPropertyValue(Sequence.PropertyBlendMode) != SequenceBlendMode.EffectBased;

        /// <summary>Gets or sets the opacity in percent (100 is opaque).</summary>
        public float Opacity
        {
            get { return this.GetPropertyValue(Sequence.PropertyOpacity); }
            set { this.SetPropertyValue(Sequence.PropertyOpacity, value); }
        }

        public bool IsLooping
        {
            get { return this.GetPropertyValue(Sequence.PropertyLoop); }
            set { this.SetPropertyValue(Sequence.PropertyLoop, value); }
        }

        public bool IsActive => _isActive;

        public bool IsPaused => _isPaused;

        public bool IsStopping => _isStopping;

        /// <summary>Gets the length in microseconds: the sum of the cue lengths, else the end of the last item.</summary>
        public long LengthMicroseconds
        {
            get
            {
                long length = 0;
                var cues = this.GetCueImpls();
                foreach (var cue in cues)
                {
                    length += cue.Length;
                }
                if (cues.Count > 0)
                {
                    return length;
                }
                foreach (var item in this.GetItems())
                {
                    length = Math.Max(length, item.Start + item.Length);
                }
                return length;
            }
        }

        /// <summary>Gets the current position in microseconds.</summary>
        public long PositionMicroseconds => _position;

        public TimeSpan Length => new TimeSpan(this.LengthMicroseconds * 10L);

        TimeSpan ISequence.Position => new TimeSpan(_position * 10L);

        /// <summary>
        /// Gets or sets the position in microseconds; a new position is taken up on the next frame
        /// and the current cue follows it.
        /// </summary>
        public long Position
        {
            get { return _position; }
            set
            {
                var cues = this.GetCueImpls();
                int oldCueIndex;
                lock (_sync)
                {
                    oldCueIndex = _currentCueIndex;
                    _position = Math.Max(0, value);
                    _startTime = -1;
                    _cueFade = null;
                    if (cues.Count > 0)
                    {
                        _currentCueIndex = this.CueIndexAt(cues, _position);
                    }
                }
                this.OnCueChanged(oldCueIndex);
            }
        }

        public string Identifier => this.GetPropertyValue(BaseContentClass.PropertyIdentifier);

        public ICue CurrentCue
        {
            get
            {
                var cues = this.GetCueImpls();
                var index = _currentCueIndex;
                return index >= 0 && index < cues.Count ? cues[index] : null;
            }
        }

        public string CurrentCueName => (this.CurrentCue as SequenceCueImpl)?.DisplayName;

        public ICue[] Cues => this.GetCueImpls().ToArray();

        public int MutexGroupId => this.MutexId;

        public IMutexGroup MutexGroup => this.FindMutexGroup();

        public int MutexGroupIndex
        {
            get
            {
                var group = this.FindMutexGroup();
                return group == null ? -1 : group.Sequences.IndexOf(this);
            }
        }

        #endregion

        #region Transport

        [ContentObjectMethod("Start")]
        public void Play()
        {
            if (_isStopping)
            {
                // Played again while fading out: it stops and starts afresh.
                this.StopNow();
            }
            var sequencer = this.Sequencer;
            long startPosition;
            lock (_sync)
            {
                if (_isActive && !_isPaused)
                {
                    return;
                }
                if (!_isActive)
                {
                    _position = 0;
                    _currentCueIndex = 0;
                    _renderedPosition = -1;
                    _cueFade = null;
                    _isFadingIn = true;
                    _fadeInStartTime = -1;
                }
                startPosition = _isActive ? -1 : this.StartPosition;
                _startTime = -1;
                _isActive = true;
                _isPaused = false;
                _isStopping = false;
                _isFinishing = false;
            }
            if (startPosition > 0)
            {
                this.Position = startPosition;
            }
            this.SetPropertyValue(Sequence.PropertyFinishing, false);
            this.SetPropertyValue(Sequence.PropertyPlaybackState, PlaybackState.Playing);
            if (sequencer != null)
            {
                sequencer.StopMutexGroup(this);
                sequencer.RegisterSequence(this);
                sequencer.OnSequenceStarted(this);
            }
            this.Started?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the sequence. A playing sequence that has rendered frames fades out first: it goes on
        /// for its SequenceFadeOutTime by its SequenceFadeOutMode and then stops (see <see cref="RenderLayer"/>).
        /// </summary>
        [ContentObjectMethod("Stop")]
        public void Stop()
        {
            var fadeOutTime = this.GetPropertyValue(Sequence.PropertySequenceFadeOutTime);
            var fadeOutMode = this.GetPropertyValue(Sequence.PropertySequenceFadeOutMode);
            var fading = false;
            lock (_sync)
            {
                if (!_isActive || _isStopping)
                {
                    return;
                }
                if (fadeOutTime > 0 && fadeOutMode != SequenceFadeMode.DoNothing && _renderedPosition >= 0 && !_isPaused && this.Sequencer != null)
                {
                    _isStopping = true;
                    _stopStartTime = -1;
                    _stopFadeOutTime = fadeOutTime;
                    _stopFadeMode = fadeOutMode;
                    fading = true;
                }
            }
            if (fading)
            {
                this.SetPropertyValue(Sequence.PropertyStopping, true);
                return;
            }
            this.StopNow();
        }

        private void StopNow()
        {
            lock (_sync)
            {
                if (!_isActive)
                {
                    return;
                }
                _isStopping = true;
                _isActive = false;
                _isPaused = false;
            }
            this.Sequencer?.UnregisterSequence(this);
            lock (_sync)
            {
                _isStopping = false;
                _position = 0;
                _startTime = -1;
                _renderedPosition = -1;
                _cueFade = null;
            }
            this.SetPropertyValue(Sequence.PropertyStopping, false);
            this.SetPropertyValue(Sequence.PropertyPlaybackState, PlaybackState.Stopped);
            this.Sequencer?.OnSequenceStopped(this);
            this.Stopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Lets a looping sequence run to its end once more and then stop.</summary>
        public void Finish()
        {
            this.SetFinish(true);
        }

        /// <summary>
        /// Sets or clears the finish mode: while set, the sequence does not loop and stops at its end.
        /// </summary>
        [ContentObjectMethod("SetFinish")]
        public void SetFinish(bool finish)
        {
            _isFinishing = finish;
            this.SetPropertyValue(Sequence.PropertyFinishing, finish);
        }

        [ContentObjectMethod("Pause")]
        public void Pause()
        {
            lock (_sync)
            {
                if (!_isActive || _isPaused)
                {
                    return;
                }
                _isPaused = true;
            }
            this.SetPropertyValue(Sequence.PropertyPlaybackState, PlaybackState.Paused);
            this.Sequencer?.OnSequencePaused(this);
            this.Paused?.Invoke(this, EventArgs.Empty);
        }

        [ContentObjectMethod("Continue")]
        public void Resume()
        {
            lock (_sync)
            {
                if (!_isActive || !_isPaused)
                {
                    return;
                }
                _isPaused = false;
                _startTime = -1;
            }
            this.SetPropertyValue(Sequence.PropertyPlaybackState, PlaybackState.Playing);
            this.Sequencer?.OnSequenceResumed(this);
            this.Resumed?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Cues

        [ContentObjectMethod("GotoCue")]
        public void GoToCue(ICue cue)
        {
            var index = this.GetCueImpls().IndexOf(cue as SequenceCueImpl);
            if (index >= 0)
            {
                this.GoToCueIndex(index);
            }
        }

        [ContentObjectMethod("GotoNextCue")]
        public void GoToNextCue()
        {
            var cues = this.GetCueImpls();
            var index = _currentCueIndex + 1;
            // Cues marked as skipped are passed over on NextCue.
            while (index < cues.Count && cues[index].IsSkippedOnNext)
            {
                index++;
            }
            if (index < cues.Count)
            {
                this.GoToCueIndex(index);
            }
        }

        [ContentObjectMethod("GotoPreviousCue")]
        public void GoToPreviousCue()
        {
            if (_currentCueIndex > 0)
            {
                this.GoToCueIndex(_currentCueIndex - 1);
            }
        }

        /// <summary>Goes to the start of <paramref name="cue"/> and starts the sequence if it is not playing.</summary>
        [ContentObjectMethod("StartCue")]
        public void StartCue(ICue cue)
        {
            this.Play();
            this.GoToCue(cue);
        }

        /// <summary>
        /// Goes to the start of the cue before the current one when the current cue has been playing for
        /// less than <paramref name="thresholdMicroseconds"/>, else back to the start of the current cue.
        /// </summary>
        public void PreviousCue(long thresholdMicroseconds)
        {
            var cues = this.GetCueImpls();
            if (cues.Count == 0)
            {
                return;
            }
            var index = Math.Min(_currentCueIndex, cues.Count - 1);
            long start = 0;
            for (var i = 0; i < index; i++)
            {
                start += cues[i].Length;
            }
            if (_position - start < thresholdMicroseconds && index > 0)
            {
                index--;
            }
            this.GoToCueIndex(index);
        }

        public ICue GetCueByIdentifier(string identifier)
        {
            return this.GetCueImpls().Find(c => c.Identifier == identifier);
        }

        public ICue GetCueByDisplayName(string displayName)
        {
            return this.GetCueImpls().Find(c => c.DisplayName == displayName);
        }

        private void GoToCueIndex(int index)
        {
            var cues = this.GetCueImpls();
            long start = 0;
            for (var i = 0; i < index; i++)
            {
                start += cues[i].Length;
            }
            int oldCueIndex;
            lock (_sync)
            {
                oldCueIndex = _currentCueIndex;
                // Going to a cue is a skip function: the cue left fades out by its skip fade mode.
                _cueFade = this.CreateCueFade(cues, oldCueIndex, index, start, true);
                _currentCueIndex = index;
                _position = start;
                _startTime = -1;
            }
            this.OnCueChanged(oldCueIndex);
        }

        /// <summary>
        /// Creates the fade from the cue at <paramref name="leftIndex"/> (last rendered at
        /// <see cref="_renderedPosition"/>) to the cue at <paramref name="enteredIndex"/>, which starts at
        /// <paramref name="enteredStart"/>; null when nothing was rendered yet or the mode is DoNothing.
        /// The cue left gives the mode (its skip or regular fade-out mode, MatchSequence taking the
        /// sequence's CueSkipFadeMode or CueFadeMode) and the fade-out time, the cue entered the fade-in
        /// time; a cue that uses the sequence fade times takes the sequence's CueFadeInTime/CueFadeOutTime.
        /// </summary>
        private CueFade CreateCueFade(List<SequenceCueImpl> cues, int leftIndex, int enteredIndex, long enteredStart, bool skip)
        {
            if (!_isActive || _renderedPosition < 0 || leftIndex < 0 || leftIndex >= cues.Count || enteredIndex < 0 || enteredIndex >= cues.Count)
            {
                return null;
            }
            var left = cues[leftIndex];
            var entered = cues[enteredIndex];
            // The cue and sequence enums share their names but not their numbers. SkipFadeMode's comment on
            // MatchSequence also says "First frame will be skipped"; nothing states which frame, so no
            // frame is skipped here.
            var cueMode = skip ? left.SkipMode.ToString() : left.FadeMode.ToString();
            var mode = cueMode == nameof(SkipFadeMode.MatchSequence)
                ? (skip ? _cueSkipFadeMode : _cueFadeMode)
                : (SequenceFadeMode)Enum.Parse(typeof(SequenceFadeMode), cueMode);
            if (mode == SequenceFadeMode.DoNothing)
            {
                return null;
            }
            return new CueFade
            {
                Mode = mode,
                EnteredStart = enteredStart,
                LeftPosition = _renderedPosition,
                FadeInTime = entered.UseSequenceFadeTime ? _cueFadeInTime : entered.FadeInTime,
                FadeOutTime = left.UseSequenceFadeTime ? _cueFadeOutTime : left.FadeOutTime
            };
        }

        /// <summary>Raises <see cref="CueChanged"/> when the current cue is no longer <paramref name="oldCueIndex"/>.</summary>
        private void OnCueChanged(int oldCueIndex)
        {
            var index = _currentCueIndex;
            if (index != oldCueIndex)
            {
                this.CueChanged?.Invoke(this, new Torverex.Contracts.Internal.Common.ValueEventArgs<int>(index));
            }
        }

        private int CueIndexAt(List<SequenceCueImpl> cues, long position)
        {
            long end = 0;
            for (var i = 0; i < cues.Count; i++)
            {
                end += cues[i].Length;
                if (position < end)
                {
                    return i;
                }
            }
            return cues.Count - 1;
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Advances the position to the output time of <paramref name="state"/> and returns the work that
        /// renders the items at that position; the sequencer runs it after releasing its lock.
        /// </summary>
        internal Action RenderLayer(IStageState state, float opacity)
        {
            var now = state.OutputTime;
            var length = this.LengthMicroseconds;
            var completed = false;
            long position;
            int oldCueIndex;
            int newCueIndex;
            bool hasCues;
            bool cueEnded;
            CueFade fade;
            var sequenceFadeIn = 1.0f;
            var stopFade = 1.0f;
            var stopEnded = false;

            lock (_sync)
            {
                oldCueIndex = _currentCueIndex;
                // While stopping, only CrossFade plays on; the other modes hold the last frame.
                if (_startTime < 0 || _isPaused || (_isStopping && _stopFadeMode != SequenceFadeMode.CrossFade))
                {
                    // Rebase so the position continues from where it was set or paused.
                    _startTime = now - _position;
                }
                _position = now - _startTime;
                cueEnded = this.ApplyCuePlayMode(now);

                if (length > 0 && _position >= length)
                {
                    if (this.IsLooping && !_isFinishing)
                    {
                        _startTime += length * ((_position) / length);
                        _position = now - _startTime;
                    }
                    else
                    {
                        _position = length;
                        completed = true;
                    }
                }
                position = _position;
                var cues = this.GetCueImpls();
                hasCues = cues.Count > 0;
                if (cues.Count > 0)
                {
                    _currentCueIndex = this.CueIndexAt(cues, position);
                }
                newCueIndex = _currentCueIndex;
                if (newCueIndex != oldCueIndex && !completed)
                {
                    // Playback ran into the next cue: the cue left fades out by its regular fade-out mode.
                    long enteredStart = 0;
                    for (var i = 0; i < newCueIndex; i++)
                    {
                        enteredStart += cues[i].Length;
                    }
                    _cueFade = this.CreateCueFade(cues, oldCueIndex, newCueIndex, enteredStart, false);
                }
                fade = _cueFade;
                if (fade != null && (position < fade.EnteredStart || position - fade.EnteredStart >= Math.Max(fade.FadeInTime, fade.FadeOutTime)))
                {
                    // The fade is over (or the position went back before it began).
                    _cueFade = fade = null;
                }
                _renderedPosition = position;

                if (_isFadingIn)
                {
                    // The sequence fade-in time applies when the sequence starts: it fades in linearly.
                    if (_fadeInStartTime < 0)
                    {
                        _fadeInStartTime = now;
                    }
                    var fadeInTime = this.GetPropertyValue(Sequence.PropertySequenceFadeInTime);
                    if (now - _fadeInStartTime >= fadeInTime)
                    {
                        _isFadingIn = false;
                    }
                    else
                    {
                        sequenceFadeIn = (now - _fadeInStartTime) / (float)fadeInTime;
                    }
                }

                if (_isStopping)
                {
                    // The sequence fade-out: linear, but HoldLastFrame holds the last frame unfaded;
                    // the sequence stops when the fade-out time has passed.
                    if (_stopStartTime < 0)
                    {
                        _stopStartTime = now;
                    }
                    var elapsed = now - _stopStartTime;
                    stopEnded = elapsed >= _stopFadeOutTime;
                    if (!stopEnded && _stopFadeMode != SequenceFadeMode.HoldLastFrame)
                    {
                        stopFade = 1.0f - elapsed / (float)_stopFadeOutTime;
                    }
                }
            }

            this.SetPropertyValue(Sequence.PropertyPlayerPosition, position);

            var sequencer = this.Sequencer;
            var items = this.GetItems();
            return () =>
            {
                if (stopEnded)
                {
                    this.StopNow();
                    return;
                }
                // Playback that left a cue, reached the end of a Wait or Repeat cue, or the end of the sequence, completed that cue.
                if (hasCues && (completed || cueEnded || newCueIndex != oldCueIndex))
                {
                    this.CueCompleted?.Invoke(this, EventArgs.Empty);
                }
                if (newCueIndex != oldCueIndex)
                {
                    this.CueChanged?.Invoke(this, new Torverex.Contracts.Internal.Common.ValueEventArgs<int>(newCueIndex));
                }
                if (!completed)
                {
                    var fadeIn = 1.0f;
                    var layerOpacity = opacity * sequenceFadeIn * stopFade;
                    if (fade != null)
                    {
                        var elapsed = position - fade.EnteredStart;
                        // The cue left renders below the cue entered: CrossFade plays it on, FadeFromLastFrame
                        // fades its last frame out, HoldLastFrame holds its last frame without fading, each
                        // for the fade-out time; the cue entered fades in linearly over its fade-in time.
                        if (elapsed < fade.FadeOutTime)
                        {
                            var leftPosition = fade.Mode == SequenceFadeMode.CrossFade ? fade.LeftPosition + elapsed : fade.LeftPosition;
                            var fadeOut = fade.Mode == SequenceFadeMode.HoldLastFrame ? 1.0f : 1.0f - elapsed / (float)fade.FadeOutTime;
                            RenderItems(items, sequencer, state, leftPosition, layerOpacity * fadeOut);
                        }
                        if (elapsed < fade.FadeInTime)
                        {
                            fadeIn = elapsed / (float)fade.FadeInTime;
                        }
                    }
                    RenderItems(items, sequencer, state, position, layerOpacity * fadeIn);
                    return;
                }

                this.StopNow();
                sequencer?.OnSequenceCompleted(this);
                this.Completed?.Invoke(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Applies the play mode of the cue whose end the playback has just passed: Continue plays on,
        /// Wait waits at the cue's last position, Repeat plays the cue again from its start. Called
        /// under the lock; returns whether the playback has just reached the end of a Wait or Repeat cue.
        /// </summary>
        private bool ApplyCuePlayMode(long now)
        {
            var cues = this.GetCueImpls();
            if (_renderedPosition < 0 || _currentCueIndex < 0 || _currentCueIndex >= cues.Count)
            {
                return false;
            }
            var cue = cues[_currentCueIndex];
            long cueStart = 0;
            for (var i = 0; i < _currentCueIndex; i++)
            {
                cueStart += cues[i].Length;
            }
            var cueEnd = cueStart + cue.Length;
            if (cue.PlayMode == CueMode.Continue || cue.Length <= 0 || _position < cueEnd || _renderedPosition < cueStart || _renderedPosition >= cueEnd)
            {
                return false;
            }
            _position = cue.PlayMode == CueMode.Wait ? cueEnd - 1 : cueStart + (_position - cueStart) % cue.Length;
            _startTime = now - _position;
            // A waiting cue is held at its last position frame by frame; its end is reached once.
            return cue.PlayMode == CueMode.Repeat || _renderedPosition < cueEnd - 1;
        }

        /// <summary>Renders the items that cover <paramref name="position"/>.</summary>
        private static void RenderItems(List<SequenceItemImpl> items, Sequencer sequencer, IStageState state, long position, float opacity)
        {
            foreach (var item in items)
            {
                if (position >= item.Start && position < item.Start + item.Length)
                {
                    item.UpdateStage(sequencer, state, position - item.Start + item.Offset, opacity);
                }
            }
        }

        /// <summary>A fade from the cue left to the cue entered; times in microseconds of sequence position.</summary>
        private sealed class CueFade
        {
            public SequenceFadeMode Mode;
            /// <summary>Start of the cue entered; the fade's elapsed time is the position past it.</summary>
            public long EnteredStart;
            /// <summary>Position of the last frame rendered in the cue left.</summary>
            public long LeftPosition;
            public long FadeInTime;
            public long FadeOutTime;
        }

        #endregion

        #region Helpers

        private List<SequenceItemImpl> GetItems()
        {
            var result = new List<SequenceItemImpl>();
            var items = this.GetPropertyValue(Sequence.PropertyItems);
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item is SequenceItemImpl sequenceItem)
                    {
                        result.Add(sequenceItem);
                    }
                }
            }
            return result;
        }

        private List<SequenceCueImpl> GetCueImpls()
        {
            var result = new List<SequenceCueImpl>();
            var cues = this.GetPropertyValue(Sequence.PropertyCues);
            if (cues != null)
            {
                foreach (var cue in cues)
                {
                    if (cue is SequenceCueImpl cueImpl)
                    {
                        result.Add(cueImpl);
                    }
                }
            }
            return result;
        }

        private MutexGroupImpl FindMutexGroup()
        {
            var mutexId = this.MutexId;
            if (mutexId == 0)
            {
                return null;
            }
            foreach (var instance in IoC.Get<RuntimeContent>().GetAllInstances(Torverex.Content.Model.MutexGroup.Class))
            {
                var group = instance as MutexGroupImpl;
                if (group != null && group.GetPropertyValue(Torverex.Content.Model.MutexGroup.PropertyDescriptorMutexId) == mutexId)
                {
                    return group;
                }
            }
            return null;
        }

        #endregion
    }
}
