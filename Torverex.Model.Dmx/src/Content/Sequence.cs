/*
 * Models a playable sequence as a distributed object. The constructor registers its playback
 * state, loop flag, start timestamp, two names, mutex group values and length. The getters only
 * read those values back; the class itself sets none of them. Play, Pause, Stop, SetLoop and
 * SetStartTimestamp each pass their name and any argument to InvokeEverywhere, and each is
 * virtual, so a subclass may override it.
 */
using Torverex.Model.Dmx.ArtNet;
using Torverex.Model.Dmx.Content;
using Torverex.DistributedData;
using System;

namespace Torverex.Model.Dmx.Content;

public class Sequence : DistributedObject
{
    #region Constructor

    public Sequence(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
    {
        // A new sequence starts Stopped with looping on, a zero timestamp, zero mutex values, a
        // zero length and both name strings null.
        PlaybackStateProperty = RegisterProperty<PlaybackState>("PlaybackState", PlaybackState.Stopped);
        DoLoopProperty = RegisterProperty<bool>("DoLoop", true);
        StartTimestampProperty = RegisterProperty<long>("StartTimestamp", 0);
        // Callers reading DisplayName or SympholightSequenceId must allow for null until a value
        // is set.
        DisplayNameProperty = RegisterProperty<string>("DisplayName", null);
        SympholightSequenceIdProperty = RegisterProperty<string>("SympholightSequenceId", null);
        MutexGroupIndexProperty = RegisterProperty<int>("MutexGroupIndex", 0);
        MutexGroupIdProperty = RegisterProperty<int>("MutexGroupId", 0);
        LengthProperty = RegisterProperty<TimeSpan>("Length", default(TimeSpan));
    }

    #endregion Constructor

    #region Properties

    public PlaybackState PlaybackState => PlaybackStateProperty.Value;

    public bool DoLoop => DoLoopProperty.Value;

    public long StartTimestamp => StartTimestampProperty.Value;

    public string DisplayName => DisplayNameProperty.Value;

    public string SympholightSequenceId => SympholightSequenceIdProperty.Value;

    public int MutexGroupIndex => MutexGroupIndexProperty.Value;

    public int MutexGroupId => MutexGroupIdProperty.Value;

    public TimeSpan Length => LengthProperty.Value;

    protected IDistributedObjectProperty<PlaybackState> PlaybackStateProperty;
    protected IDistributedObjectProperty<bool> DoLoopProperty;
    protected IDistributedObjectProperty<long> StartTimestampProperty;
    protected IDistributedObjectProperty<string> DisplayNameProperty;
    protected IDistributedObjectProperty<string> SympholightSequenceIdProperty;
    protected IDistributedObjectProperty<int> MutexGroupIndexProperty;
    protected IDistributedObjectProperty<int> MutexGroupIdProperty;
    protected IDistributedObjectProperty<TimeSpan> LengthProperty;

    #endregion Properties

    #region Methods

    public virtual void SetStartTimestamp(long timeStamp)
    {
        InvokeEverywhere(nameof(SetStartTimestamp), timeStamp);
    }

    /// <summary>
    /// Play, Pause and Stop forward no arguments; only the method name reaches InvokeEverywhere.
    /// </summary>
    public virtual void Play()
    {
        InvokeEverywhere(nameof(Play));
    }

    public virtual void Pause()
    {
        InvokeEverywhere(nameof(Pause));
    }

    public virtual void Stop()
    {
        InvokeEverywhere(nameof(Stop));
    }

    public virtual void SetLoop(bool bLoop)
    {
        InvokeEverywhere(nameof(SetLoop), bLoop);
    }

    #endregion Methods
}
