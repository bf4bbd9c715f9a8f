/*
 * Presents a runtime sequence to the web API and forwards state, playback commands and cue
 * navigation to the wrapped sequence. Cues are wrapped with numbers that start at 1. MVC binds it
 * through SequenceEntityBinder, which patches it from the request body. IsLooping, named loop in
 * JSON, and Opacity are its only settable properties.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Torverex.Contracts.Content;

using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace SympholightWebApi.Entities
{
	[ModelBinder(BinderType = typeof(SequenceEntityBinder))]
	public class Sequence : ISequence
	{
		private readonly ISequence _sequence;

		public Sequence(ISequence sequence)
		{
			if (sequence == null)
			{
				throw new ArgumentNullException(nameof(sequence));
			}

			_sequence = sequence;
		}

		[JsonProperty(PropertyName = "loop")]
		[ReadOnly(false)]
		public bool IsLooping
		{
			get => _sequence.IsLooping;
			set => _sequence.IsLooping = value;
		}

		[ReadOnly(true)]
		public bool IsPaused => _sequence.IsPaused;

		[ReadOnly(true)]
		public bool IsActive => _sequence.IsActive;

		[ReadOnly(true)]
		public bool IsStopping => _sequence.IsStopping;

		[ReadOnly(false)]
		public float Opacity
		{
			get => _sequence.Opacity;
			set => _sequence.Opacity = value;
		}

		[ReadOnly(true)]
		public TimeSpan Length => _sequence.Length;

		[ReadOnly(true)]
		public TimeSpan Position => _sequence.Position;

		[ReadOnly(true)]
		public string CurrentCueName => _sequence.CurrentCueName;

		[ReadOnly(true)]
		public string Identifier => _sequence.Identifier;

		[ReadOnly(true)]
		public ICue CurrentCue
		{
			get
			{
				if (_sequence.CurrentCue == null)
				{
					return null;
				}

				// Numbers cues from 1 and finds the current one by reference, so the third cue in
				// Cues gets number 3. First throws if the current cue is not in Cues.
				var current = _sequence.Cues.Select((c, i) => new { cue = c, index = i + 1 }).First(c => c.cue == _sequence.CurrentCue);

				return new Cue(current.index, _sequence.CurrentCue);
			}
		}

		[ReadOnly(true)]
		public ICue[] Cues => _sequence.Cues.Select((cue, index) => new Cue(index + 1, cue)).Cast<ICue>().ToArray();

		/// <summary>
		/// Returns the underlying cue as it is, without a number wrapper; GetCueByIdentifier below
		/// behaves the same way.
		/// </summary>
		public ICue GetCueByDisplayName(string displayName) => _sequence.GetCueByDisplayName(displayName);

		[ReadOnly(true)]
		public int MutexGroupId => _sequence.MutexGroupId;

		[ReadOnly(true)]
		public int MutexGroupIndex => _sequence.MutexGroupIndex;

		/// <summary>
		/// Kept out of JSON; group membership is exposed through MutexGroupId and MutexGroupIndex
		/// instead.
		/// </summary>
		[JsonIgnore]
		public IMutexGroup MutexGroup => _sequence.MutexGroup;

		public void Play() => _sequence.Play();

		public void Finish() => _sequence.Finish();

		public void Stop() => _sequence.Stop();

		public void Pause() => _sequence.Pause();

		public void Resume() => _sequence.Resume();

		public void GoToCue(ICue cue) => _sequence.GoToCue(cue);

		public void GoToNextCue() => _sequence.GoToNextCue();

		public void GoToPreviousCue() => _sequence.GoToPreviousCue();

		public ICue GetCueByIdentifier(string identifier) => _sequence.GetCueByIdentifier(identifier);
	}
}
