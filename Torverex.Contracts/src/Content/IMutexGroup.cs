/*
 * Playback control over one mutex group of sequences: play, pause, continue and stop, stepping or
 * jumping between sequences, and optional looping of the whole group.
 */
namespace Torverex.Contracts.Content
{
    public interface IMutexGroup
    {
        void Play();
        void Pause();
        void Continue();
        void Stop();
        void NextSequence();
        void PreviousSequence();
        void GoToSequence(ISequence sequence);

        bool LoopGroup { get; set; }

        int MutexGroupId { get; }
        ISequence[] Sequences { get; }
        int SequenceCount { get; }
        int CurrentSequenceIndex { get; }
    }
}
