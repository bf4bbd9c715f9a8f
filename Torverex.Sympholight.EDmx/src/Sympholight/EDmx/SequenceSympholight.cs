/*
 * Mirrors one runtime sequence into a distributed object in both directions. Initialize attaches
 * to the runtime sequence's playback events and copies in the display name and loop flag. Each
 * playback event then writes the matching PlaybackState and commits. When the base class reports a
 * property update or a reload, the stored values drive the runtime sequence (play, pause, resume,
 * stop, looping) and the design-time display name. Equality checks on each side keep unchanged
 * values from being written again, and until Initialize runs the synchronizing methods do nothing
 * because both references are null.
 */
using System;
using Torverex.Content.Model;
using Torverex.DistributedData;
using Torverex.Model.Dmx.Content;
using Torverex.OldRenderEngine.Sequencer.Engine;

namespace Torverex.Sympholight.EDmx
{
	public class SequenceSympholight : Model.Dmx.Content.Sequence, IDisposable
	{
		private DesignTimeContentObject? _contentObject;
		private SequenceImpl? _sequence;

		public SequenceSympholight(DistributedRepository owner, string type, string identifier)
			: base(owner, type, identifier)
		{
		}

		/// <summary>
		/// The setter commits only when the value changes, so writing back a name that already
		/// matches produces no commit.
		/// </summary>
		public string? DisplayName
		{
			get => DisplayNameProperty.Value;
			set
			{
				if (value != DisplayNameProperty.Value)
				{
					DisplayNameProperty.Value = value;
					Commit();
				}
			}
		}

		public bool DoLoop
		{
			get => DoLoopProperty.Value;
			set
			{
				if (value == DoLoopProperty.Value)
					return;
				DoLoopProperty.Value = value;
				Commit();
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null argument. Setting DisplayName and DoLoop here
		/// commits only if they differ from the values already held in the distributed properties.
		/// </summary>
		internal void Initialize(DesignTimeContentObject designTime, SequenceImpl sequence)
		{
			_contentObject = designTime ?? throw new ArgumentNullException();
			_sequence = sequence ?? throw new ArgumentNullException();
			_sequence.Started += SequenceStarted;
			_sequence.Stopped += SequenceStopped;
			_sequence.Paused += SequencePaused;
			_sequence.Resumed += SequenceResumed;

			var displayNameProperty = _contentObject.GetProperty<string, string>(BaseContentClass.PropertyDisplayName);
			DisplayName = displayNameProperty.Value;
			DoLoop = _sequence.IsLooping;
		}

		/// <summary>
		/// Unsubscribes only when Initialize has set the runtime sequence; otherwise there is
		/// nothing to detach.
		/// </summary>
		public void Dispose()
		{
			if (_sequence is not null)
			{
				_sequence.Started -= SequenceStarted;
				_sequence.Stopped -= SequenceStopped;
				_sequence.Paused -= SequencePaused;
				_sequence.Resumed -= SequenceResumed;
			}
		}

		protected override void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
		{
			// Properties are matched by reference identity. The boxed values are read with as
			// PlaybackState?, so they become null for any other value type.
			if (ReferenceEquals(property, PlaybackStateProperty))
				SynchronizePlaybackState(oldValue as PlaybackState?, newValue as PlaybackState?);
			else if (ReferenceEquals(property, StartTimestampProperty))
				RestartPlayback();
			else if (ReferenceEquals(property, DisplayNameProperty)) 
				SynchronizeDisplayName();
			else if (ReferenceEquals(property, DoLoopProperty))
				SynchronizeDoLoop();
		}

		protected override void OnReload()
		{
			// Passing null as the old state sends a Running state down the "no previous state"
			// branch, which plays only when the sequence is inactive. The display name is not
			// resynchronized on reload.
			SynchronizePlaybackState(null, PlaybackState);
			SynchronizeDoLoop();
		}

		void SynchronizePlaybackState(PlaybackState? oldState, PlaybackState? newState)
		{
			// Returns early when the new state is unknown, unchanged, or no runtime sequence is
			// attached.
			if (!newState.HasValue || oldState == newState || _sequence == null)
				return;

			switch (newState.Value)
			{
				case PlaybackState.Stopped:
					if (_sequence.IsActive)
						_sequence.Stop();
					break;
				case PlaybackState.Running:
					// Worked cases: Paused→Running resumes only if the sequence reports IsPaused;
					// Stopped→Running calls Play; null→Running calls Play only when the sequence
					// is not active.
					if (oldState.HasValue)
					{
						if (oldState == PlaybackState.Paused)
						{
							if (_sequence.IsPaused)
								_sequence.Resume();
						}
						else
							_sequence.Play();
					}
					else if (!_sequence.IsActive)
						_sequence.Play();
					break;
				case PlaybackState.Paused:
					if (!_sequence.IsPaused)
						_sequence.Pause();
					break;
			}
		}

		private void RestartPlayback()
		{
			_sequence?.Play();
		}

		private void SynchronizeDisplayName()
		{
			// Without an attached design-time object there is nothing to update. Any exception
			// from reading or writing that property is discarded by the empty catch.
			if (_contentObject is null)
				return;
			try
			{
				var displayNameProperty = _contentObject.GetProperty<string, string>(BaseContentClass.PropertyDisplayName);
				if (displayNameProperty != null && displayNameProperty.Value != DisplayName)
					displayNameProperty.Value = DisplayName;
			}
			catch
			{
			}
		}

		private void SynchronizeDoLoop()
		{
			// Writes IsLooping only when it differs from the stored DoLoop value.
			if (_sequence is not null)
				if (_sequence.IsLooping != DoLoop)
					_sequence.IsLooping = DoLoop;
		}

		/// <summary>
		/// Each playback event handler writes and commits only when the stored state differs.
		/// Started and Resumed both map to Running.
		/// </summary>
		private void SequenceStarted(object? sender, EventArgs e)
		{
			if (PlaybackState != PlaybackState.Running)
			{
				PlaybackStateProperty.Value = PlaybackState.Running;
				Commit();
			}
		}

		private void SequenceStopped(object? sender, EventArgs e)
		{
			if (PlaybackState != PlaybackState.Stopped)
			{
				PlaybackStateProperty.Value = PlaybackState.Stopped;
				Commit();
			}
		}

		private void SequencePaused(object? sender, EventArgs e)
		{
			if (PlaybackState != PlaybackState.Paused)
			{
				PlaybackStateProperty.Value = PlaybackState.Paused;
				Commit();
			}
		}

		private void SequenceResumed(object? sender, EventArgs e)
		{
			if (PlaybackState != PlaybackState.Running)
			{
				PlaybackStateProperty.Value = PlaybackState.Running;
				Commit();
			}
		}
	}

}
