/*
 * Keeps an ordered set of sequences, one of which is current; it plays, pauses, resumes and stops
 * them and moves the current position forward or back with wraparound. Sequences are sorted by
 * mutex position on each add, and the group listens to each one's Started and Completed events.
 * Started makes the started sequence current. Completed either moves to the next sequence and
 * plays it or resets the position to 0, depending on ContinueWithNextSequence and LoopGroup. Every
 * method that indexes the list checks the index first, because it can be out of range, for example
 * 0 on an empty group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Contracts.Content;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    public sealed class MutexGroupImpl : RuntimeContentObject, IMutexGroup, INotifyPropertyChanged
    {
        private readonly List<SequenceImpl> sequences = new List<SequenceImpl>();
        /// <summary>
        /// A read-only view over sequences, so it reflects later adds, removes and sorts.
        /// </summary>
        private readonly ReadOnlyCollection<SequenceImpl> sequencesReadOnly;
        private bool loopGroup;
        private int currentSequenceIndex;
        private bool continueWithNextSequence;

        public MutexGroupImpl(RuntimeContent owner, Guid id,
            object designTimeObjectIdentificator)
            :
            base(owner, MutexGroup.Type, id, designTimeObjectIdentificator)
        {
            this.currentSequenceIndex = 0;
            this.LoopGroup = false;
            this.continueWithNextSequence = false;
            this.sequencesReadOnly = this.sequences.AsReadOnly();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Count => this.sequences.Count;

        public bool LoopGroup
        {
            get { return this.loopGroup; }
            set { this.loopGroup = value; }
        }

        public bool ContinueWithNextSequence
        {
            get { return this.continueWithNextSequence; }
            set { this.continueWithNextSequence = value; }
        }

        public int MutexGroupId =>
            GetPropertyValue(MutexGroup.PropertyDescriptorMutexId);

        public int SequenceCount => this.sequences.Count;

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public int CurrentSequenceIndex
        {
            get { return this.currentSequenceIndex; }
            private set
            {
                if (this.currentSequenceIndex == value)
                {
                    return;
                }

                this.currentSequenceIndex = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentSequenceIndex"));
            }
        }

        public ReadOnlyCollection<SequenceImpl> Sequences
        {
            get { return this.sequencesReadOnly; }
        }

        /// <summary>
        /// Builds a new array on every access.
        /// </summary>
        ISequence[] IMutexGroup.Sequences => this.sequences.ConvertAll<ISequence>(s => s).ToArray();

        public string GetCurrentSequenceIdentifier()
        {
            return this.CurrentSequenceIndex < 0 || this.CurrentSequenceIndex >= this.sequences.Count
                ? string.Empty
                : this.sequences[this.CurrentSequenceIndex].Identifier;
        }

        public string GetCurrentSequenceDisplayName()
        {
            if (this.CurrentSequenceIndex < 0 || this.CurrentSequenceIndex >= this.sequences.Count)
            {
                return string.Empty;
            }

            var currentSequence = this.sequences[this.CurrentSequenceIndex];
            if (currentSequence == null)
            {
                return string.Empty;
            }

            return currentSequence.GetPropertyValue(BaseContentClass.PropertyDisplayName);
        }

        /// <summary>
        /// Ignores a sequence already in the group, so its handlers are attached once. Sorting
        /// after the add does not move CurrentSequenceIndex, which keeps its number even if a
        /// different sequence now sits there.
        /// </summary>
        public void AddSequence(SequenceImpl sequence)
        {
            if (!this.sequences.Contains(sequence))
            {
                sequence.Completed += PreviousSequenceEvent;
                sequence.Started += NextSequenceEvent;
                this.sequences.Add(sequence);
                this.UpdateSequenceOrder();
            }
        }

        /// <summary>
        /// Detaches the handlers and removes the sequence without adjusting CurrentSequenceIndex;
        /// Play and the name getters treat an index past the end as no current sequence.
        /// </summary>
        public void RemoveSequence(SequenceImpl sequence)
        {
            sequence.Completed -= PreviousSequenceEvent;
            sequence.Started -= NextSequenceEvent;
            this.sequences.Remove(sequence);
        }

        public void UpdateSequenceOrder()
        {
            // Sorts ascending by mutex position: positions 3 and 1 give 3 - 1 = 2, so the second
            // sequence sorts first.
            this.sequences.Sort((s1, s2) => s1.GetPropertyValue(Sequence.PropertyMutexPosition) -
                s2.GetPropertyValue(Sequence.PropertyMutexPosition));
        }

        [Obsolete("Use the play method instead.")]
        public void Start()
        {
            this.Play();
        }

        [ContentObjectMethod("Start")]
        public void Play()
        {
            // Does nothing when the group is empty or the index is out of range.
            if (this.CurrentSequenceIndex >= 0
                && this.CurrentSequenceIndex < this.sequences.Count)
            {
                this.sequences[this.CurrentSequenceIndex].Play();
            }
        }

        [ContentObjectMethod("Pause")]
        public void Pause()
        {
            // Only the first active sequence in list order is paused.
            int activeSequenceIndex = -1;
            for (int i = 0; i < this.sequences.Count; i++)
            {
                if (this.sequences[i].IsActive)
                {
                    activeSequenceIndex = i;
                    break;
                }
            }
            if (activeSequenceIndex > -1)
            {
                this.sequences[activeSequenceIndex].Pause();
            }
        }

        [ContentObjectMethod("Continue")]
        public void Continue()
        {
            // Resumes only the first sequence that is both active and paused.
            int pausedActiveSequenceIndex = -1;
            for (int i = 0; i < this.sequences.Count; i++)
            {
                if (this.sequences[i].IsActive && sequences[i].IsPaused)
                {
                    pausedActiveSequenceIndex = i;
                    break;
                }
            }
            if (pausedActiveSequenceIndex > -1)
            {
                this.sequences[pausedActiveSequenceIndex].Resume();
            }
        }

        [ContentObjectMethod("Stop")]
        public void Stop()
        {
            for (int i = 0; i < this.sequences.Count; i++)
            {
                this.sequences[i].Stop();
            }
        }

        [ContentObjectMethod("NextSequence")]
        public void NextSequence()
        {
            // The index moves first, so Play starts the sequence after the active one.
            this.NextSequenceEvent();
            this.Play();
        }

        [ContentObjectMethod("PreviousSequence")]
        public void PreviousSequence()
        {
            this.PreviousSequenceEvent();
            this.Play();
        }

        public void GoToSequence(ISequence sequence)
        {
            // Rejects null, any ISequence that is not a SequenceImpl, and a sequence outside this
            // group, then goes through the index overload, which also plays it.
            if (sequence == null)
            {
                throw new ArgumentNullException("sequence");
            }

            var sequenceImpl = sequence as SequenceImpl;
            if (sequenceImpl == null)
            {
                throw new InvalidCastException();
            }

            int index = this.sequences.IndexOf(sequenceImpl);
            if (index < 0)
            {
                throw new ArgumentException("The referenced sequence is unknown", "sequence");
            }

            this.GotoSequence(index);
        }

        [ContentObjectMethod("GotoSequence")]
        public void GotoSequence(int index)
        {
            // Clamps into range: with 3 sequences, 7 becomes 2 and -4 becomes 0; with none, the
            // result is 0 and Play does nothing.
            index = Math.Min(index, this.sequences.Count - 1);
            this.CurrentSequenceIndex = Math.Max(index, 0);
            this.Play();
        }

        /// <summary>
        /// Started handler: makes the sequence that just started current and ignores senders not in
        /// this group.
        /// </summary>
        private void NextSequenceEvent(object sender, EventArgs e)
        {
            var startedSequence = sender as SequenceImpl;
            if (startedSequence != null)
            {
                int activeSeqIndex = this.sequences.IndexOf(startedSequence);
                if (activeSeqIndex >= 0)
                {
                    this.CurrentSequenceIndex = activeSeqIndex;
                }
            }
        }

        /// <summary>
        /// Steps from the first active sequence: after the last one it wraps to 0, otherwise it
        /// takes the next index. With nothing active it steps from CurrentSequenceIndex, so with 3
        /// sequences, 2 becomes 0.
        /// </summary>
        private void NextSequenceEvent()
        {
            bool isSequenceActive = false;
            for (int i = 0; i < this.sequences.Count; i++)
            {
                if (this.sequences[i].IsActive)
                {
                    isSequenceActive = true;
                    if (this.sequences[this.sequences.Count - 1].Equals(this.sequences[i]))
                    {
                        this.CurrentSequenceIndex = 0;
                        break;
                    }

                    this.CurrentSequenceIndex = i + 1;
                    break;
                }
            }
            if (!isSequenceActive)
            {
                this.CurrentSequenceIndex = this.CurrentSequenceIndex + 1 >= this.sequences.Count
                    ? 0
                    : this.CurrentSequenceIndex + 1;
            }
        }

        /// <summary>
        /// Mirror of the forward step: from the first sequence it wraps to the last. With nothing
        /// active and 3 sequences, 0 becomes 2; on an empty group the index becomes -1, which Play
        /// ignores.
        /// </summary>
        private void PreviousSequenceEvent()
        {
            bool isSequenceActive = false;
            for (int i = 0; i < this.sequences.Count; i++)
            {
                if (this.sequences[i].IsActive)
                {
                    isSequenceActive = true;
                    if (this.sequences[0].Equals(this.sequences[i]))
                    {
                        this.CurrentSequenceIndex = this.sequences.Count - 1;
                        break;
                    }

                    this.CurrentSequenceIndex = i - 1;
                    break;
                }
            }
            if (!isSequenceActive)
            {
                this.CurrentSequenceIndex = this.CurrentSequenceIndex - 1 < 0
                    ? this.sequences.Count - 1
                    : this.CurrentSequenceIndex - 1;
            }
        }

        /// <summary>
        /// Completed handler. With ContinueWithNextSequence set, finishing the last sequence
        /// without LoopGroup resets to 0 without playing, and every other case advances and plays
        /// the next sequence; without it, the position always returns to 0.
        /// </summary>
        private void PreviousSequenceEvent(object sender, EventArgs e)
        {
            if (this.continueWithNextSequence)
            {
                if (this.CurrentSequenceIndex == this.Count - 1 && !this.loopGroup)
                {
                    this.CurrentSequenceIndex = 0;
                }
                else
                {
                    this.NextSequence();
                }
            }
            else
            {
                this.CurrentSequenceIndex = 0;
            }
        }
    }
}
