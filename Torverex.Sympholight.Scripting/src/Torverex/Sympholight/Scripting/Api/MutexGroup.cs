/*
 * Wraps an IMutexGroup for scripts and passes each playback call, navigation call and property
 * straight through to the wrapped instance. The constructor rejects null, so no member needs its
 * own null check before using the wrapped group.
 */
using Torverex.License.Contracts.Internal;
using Torverex.Contracts.Content;
using Torverex.Contracts.Rdm;
using License.Attributes;
using System;
using System.Linq;

namespace Torverex.Sympholight.Scripting.Api {
    [ScriptLicense(LicenseOptions.CheckMembers)]
    internal sealed class MutexGroup {

		readonly IMutexGroup _mutexGroup;

		internal MutexGroup(IMutexGroup mutexGroup) {
			if (mutexGroup == null) {
				throw new ArgumentNullException("mutexGroup");
			}
			_mutexGroup = mutexGroup;
		}

		#region Methods
		public void Play() {
			_mutexGroup.Play();
		}
		public void Pause() {
			_mutexGroup.Pause();
		}
		public void Continue() {
			_mutexGroup.Continue();
		}
		public void Stop() {
			_mutexGroup.Stop();
		}
		public void NextSequence() {
			_mutexGroup.NextSequence();
		}
		public void PreviousSequence() {
			_mutexGroup.PreviousSequence();
		}
		public void GoToSequence(ISequence sequence) {
			_mutexGroup.GoToSequence(sequence);
		}
		#endregion

		#region Properties
		public bool LoopGroup {
			get { return _mutexGroup.LoopGroup; }
			set { _mutexGroup.LoopGroup = value; }
		}
		public int MutexGroupId {
			get { return _mutexGroup.MutexGroupId; }
		}
		public ISequence[] Sequences {
			// ToArray builds a new array on each read, so a script that reassigns slots in the
			// returned array does not change the group's own sequence collection. Cache the result
			// rather than reading it inside a loop.
			get { return _mutexGroup.Sequences.ToArray(); }
		}
		public int SequenceCount {
			get { return _mutexGroup.SequenceCount; }
		}
		public int CurrentSequenceIndex {
			get { return _mutexGroup.CurrentSequenceIndex; }
		}
		#endregion
	}
}
