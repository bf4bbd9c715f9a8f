/*
 * Exposes a mutex group to scripts by forwarding each playback command and property to the
 * IMutexGroup given at construction, adding no logic of its own. The only extra behaviour is the
 * constructor's null guard and Sequences handing out a fresh array instead of the underlying
 * collection.
 */
using System;
using System.Linq;
using Torverex.Contracts.Content;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Internal
{
    /// <summary>
    ///     ミューテックスグループをAPIとして表現するクラス。
    /// </summary>
    [ApiLicense(LicenseOptions.Required)]
    internal sealed class ApiMutexGroup
    {
        /// <summary>インターフェースの実体</summary>
        private readonly IMutexGroup mMutexGroup;

        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        /// <param name="mutexGroup">インターフェースの実体</param>
        internal ApiMutexGroup(IMutexGroup mutexGroup)
        {
            // Rejecting null here lets every forwarding member dereference mMutexGroup without a
            // check of its own.
            if (mutexGroup == null)
            {
                throw new ArgumentNullException(nameof(mutexGroup));
            }

            mMutexGroup = mutexGroup;
        }

        public void Play()
        {
            mMutexGroup.Play();
        }

        public void Pause()
        {
            mMutexGroup.Pause();
        }

        public void Continue()
        {
            mMutexGroup.Continue();
        }

        public void Stop()
        {
            mMutexGroup.Stop();
        }

        public void NextSequence()
        {
            mMutexGroup.NextSequence();
        }

        public void PreviousSequence()
        {
            mMutexGroup.PreviousSequence();
        }

        public void GoToSequence(ISequence sequence)
        {
            mMutexGroup.GoToSequence(sequence);
        }

        public bool LoopGroup
        {
            get { return mMutexGroup.LoopGroup; }
            // The setter writes straight through to the wrapped group, and no local copy of the
            // flag is kept.
            set { mMutexGroup.LoopGroup = value; }
        }

        public int MutexGroupId
        {
            get { return mMutexGroup.MutexGroupId; }
        }

        public ISequence[] Sequences
        {
            // ToArray builds a new array on each read, so a script that overwrites or reorders the
            // returned array does not alter the group's own sequence collection; with five
            // sequences, each read allocates a fresh five-element array.
            get { return mMutexGroup.Sequences.ToArray(); }
        }

        public int SequenceCount
        {
            get { return mMutexGroup.SequenceCount; }
        }

        public int CurrentSequenceIndex
        {
            get { return mMutexGroup.CurrentSequenceIndex; }
        }
    }
}
