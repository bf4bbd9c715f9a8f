/*
 * Reaches every sequence by index or identifier and sends playback commands addressed by
 * identifier string; Count bounds the index given to GetSequenceAt.
 */
namespace Torverex.Contracts.Content
{
    public interface ISequences
    {
        int Count { get; }     // Returns the Total Number of Sequences.

        ISequence[] GetSequences();

        ISequence GetSequenceAt(int index);
        ISequence GetSequenceByIdentifier(string identifier);

        void Play(string identifier);
        void Pause(string identifier);
        void Stop(string identifier);
        void Resume(string identifier);
        void Finish(string identifier);
    }
}
