/*
 * Exposes a mutex group to scripts by forwarding every playback command and property to the
 * wrapped IMutexGroup, holding no state of its own beyond that reference.
 */
using System;
using System.Linq;
using Torverex.Contracts.Content;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api;

[LicenseOptions(LicenseOptions.MutexGroups)]
internal sealed class MutexGroup
{
    private readonly IMutexGroup _mutexGroup;

    internal MutexGroup(IMutexGroup mutexGroup)
    {
        // Rejecting null here means the forwarding members below never need their own null check.
        if (mutexGroup == null)
        {
            throw new ArgumentNullException(nameof(mutexGroup));
        }

        _mutexGroup = mutexGroup;
    }

    public void Play()
    {
        _mutexGroup.Play();
    }

    public void Pause()
    {
        _mutexGroup.Pause();
    }

    public void Continue()
    {
        _mutexGroup.Continue();
    }

    public void Stop()
    {
        _mutexGroup.Stop();
    }

    public void NextSequence()
    {
        _mutexGroup.NextSequence();
    }

    public void PreviousSequence()
    {
        _mutexGroup.PreviousSequence();
    }

    public void GoToSequence(ISequence sequence)
    {
        _mutexGroup.GoToSequence(sequence);
    }

    public bool LoopGroup
    {
        get => _mutexGroup.LoopGroup;
        set => _mutexGroup.LoopGroup = value;
    }

    public int MutexGroupId => _mutexGroup.MutexGroupId;

    /// <summary>
    /// ToArray builds a new array on each read, so a script that replaces items in it does not
    /// change the group's own sequence collection.
    /// </summary>
    public ISequence[] Sequences => _mutexGroup.Sequences.ToArray();

    public int SequenceCount => _mutexGroup.SequenceCount;

    public int CurrentSequenceIndex => _mutexGroup.CurrentSequenceIndex;
}
