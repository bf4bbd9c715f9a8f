/*
 * A bounded, lock-protected FIFO of DALI command sequences that folds repeated commands into one
 * entry. Enqueue first drops the oldest entries once the list exceeds Size. It then looks for a
 * queued sequence whose merge identifier matches the new one and, if it finds one, disposes it and
 * puts the new sequence in its slot. TryDequeue takes from the front but gives up at once if
 * another thread holds the lock. Merging depends only on DaliCommandSequenceMergeIdentifier, which
 * compares command type, protocol, address type and address.
 */
using System.Collections.Generic;
using System.Threading;
using log4net;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Engine;
using Torverex.Devices.Contracts.Internal.LogDispatcher;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Exceptions;

namespace Torverex.Dali.Engine
{
  #region DaliCommandSequenceMergeIdentifier

  /// <summary>
  /// Key that decides whether two queued sequences target the same setting on the same device, so
  /// the newer one can replace the older.
  /// </summary>
  internal class DaliCommandSequenceMergeIdentifier
  {
    #region MergableCommandType enum

    public enum MergableCommandType
    {
      StdSetArcValue,
      StdStepUpDownArcValue,
      StdSetFadeTime,
      StdSetFadeRate,
      StdGoToScene,
      StdSetDt8ColorTemperature
    }

    #endregion

    public readonly DaliProtocolType ProtocolType;
    public readonly DaliAddressType AddressType;
    public readonly byte Address;
    public MergableCommandType CommandType;

    public DaliCommandSequenceMergeIdentifier(DaliProtocolType protocolType, DaliAddressType addressType, byte address, MergableCommandType commandType)
    {
      ProtocolType = protocolType;
      AddressType = addressType;
      Address = address;
      CommandType = commandType;
    }

    /// <summary>
    /// True only when command type, protocol, address type and address all match; e.g. two
    /// StdSetArcValue identifiers for Single address 5 match, but the same command to a Group
    /// address 5 does not.
    /// </summary>
    public bool IsEquals(DaliCommandSequenceMergeIdentifier mergeableObject)
    {
      if (CommandType != mergeableObject.CommandType)
        return false;

      if (ProtocolType != mergeableObject.ProtocolType)
        return false;

      if (AddressType != mergeableObject.AddressType)
        return false;

      return Address == mergeableObject.Address;
    }
  }

  #endregion

  #region DaliCommandSequenceQueue

  internal class DaliCommandSequenceQueue
  {
    #region members

    private readonly List<DaliCommandSequence> _commandList = new List<DaliCommandSequence>();
    private readonly object _sync = new object();

    #endregion

    #region constructors / initializers

    public DaliCommandSequenceQueue(int size)
    {
      // IsEmpty is a flag kept beside the list: Enqueue clears it on append, TryDequeue recomputes
      // it, and an in-place replacement leaves it as it was.
      IsEmpty = true;
      Size = size;
    }

    #endregion

    #region properties

    public int Count => _commandList.Count;

    public int Size { get; set; }

    public bool IsEmpty { get; private set; }

    #endregion

    #region public member functions

    /// <summary>
    /// Chooses between index 0 and null from the IsEmpty flag, not from Count, and does not take
    /// the lock.
    /// </summary>
    public DaliCommandSequence First()
    {
      if (!IsEmpty)
      {
        return _commandList[0];
      }
      return null;
    }

    public void Enqueue(DaliCommandSequence newCommand)
    {
      if (newCommand == null)
        return;

      lock (_sync)
      {
        //delete first queue items if we're over the limit
        while (_commandList.Count > Size)
        {
          _commandList[0]?.Dispose();
          _commandList.RemoveAt(0);
        }

        // Scans from newest to oldest, so only the most recent matching entry is replaced, and the
        // new sequence takes over that entry's place in the order rather than going to the back.
        for (int i = (_commandList.Count - 1); i >= 0; i--) // remove old instead of first new command  
        {
          DaliCommandSequence currentCommand = _commandList[i];
          if (!CanSubstituteThisCommandSeq(newCommand, currentCommand))
            continue;

          // The superseded sequence is disposed here because the queue no longer holds it and will
          // never hand it out.
          _commandList[i]?.Dispose();
          _commandList[i] = newCommand;
          return;
        }
        _commandList.Add(newCommand);
        IsEmpty = false;
      }
    }

    public bool TryDequeue(out DaliCommandSequence command)
    {
      command = null;

      // Non-blocking: if an Enqueue or another dequeue holds the lock, this returns false at once
      // instead of waiting.
      if (!Monitor.TryEnter(_sync))
      {
        return false;
      }

      try
      {
        if (_commandList.Count > 0)
        {
          command = _commandList[0];
          _commandList.RemoveAt(0);
          IsEmpty = _commandList.Count == 0;
        }
      }
      finally
      {
        Monitor.Exit(_sync);
      }

      // False covers both an empty queue and a busy lock, so callers cannot tell the two apart.
      return command != null;
    }
    #endregion

    #region private member functions

    private static bool CanSubstituteThisCommandSeq(DaliCommandSequence newCommandSeq, DaliCommandSequence currentCommandSeq)
    {
      // A sequence without a merge identifier never replaces and is never replaced; it is always
      // appended.
      if (newCommandSeq.MergeIdentifier == null || currentCommandSeq.MergeIdentifier == null)
        return false;

      return newCommandSeq.MergeIdentifier.IsEquals(currentCommandSeq.MergeIdentifier);
    }
    #endregion
  }

  #endregion
}
