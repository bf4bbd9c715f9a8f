using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Dali.Engine.Commands;

namespace Torverex.Dali.Engine;

/// <summary>
/// Representation of DALI Command Sequence.
/// </summary>
/// <remarks>
/// Command sequence aggregate on or more commands.
/// Used to be able to perform multiple commands when possible and
/// to detect multiple responses in a broadcast query(addresses bus collisions).
/// </remarks>
internal class DaliCommandSequence : IDisposable
{
    /// <summary>
    /// Unique identifier.
    /// </summary>
    public uint SequenceId { get; }

    private readonly List<DaliCommand> _commands;
    private readonly List<IDaliCommandSequenceObserver> _observerList;
    private int _currentCommandIndex;
    private ProcessState _state;
    private long _processingTimeoutMicros;

    /// <summary>
    /// Defines the order how the query result bytes shall be evaluated.
    /// </summary>
    /// <remarks>
    /// DALI-2 evaluation: MsbIsAtHighestByteIndex
    /// </remarks>
    public QueryEvaluateOrder EvaluateOrder;


    /// <summary>
    /// Maps the index of a query command in the sequence to the index in the query results
    /// where its response shall be stored.
    /// A negative value discards the response of that query command.
    /// Indexes beyond the end of this list are stored unmapped.
    /// </summary>
    public readonly List<int> QueryResultsRemap = new();

    /// <summary>
    /// Indicator for the Sequence process state.
    /// </summary>
    public enum ProcessState
    {
        /// <summary>
        /// State of the properties value after HasErrors, Reset or creation.
        /// </summary>
        WaitingForProcessing = 0,
        /// <summary>
        /// The sequence is being processed.
        /// </summary>
        Processing = 1,
        /// <summary>
        /// This sequence was evaluated, no further processing is done with it.
        /// </summary>
        Evaluated = 2
    } // public enum ProcessState

    /// <summary>
    /// Order of evaluation for query responses.
    /// </summary>
    public enum QueryEvaluateOrder
    {
        /// <summary>
        /// The most significant byte is at the highest byte index.
        /// </summary>
        MsbIsAtHighestByteIndex = 0,
        /// <summary>
        /// The most significant byte is at the lowest byte index.
        /// </summary>
        MsbIsAtLowestByteIndex = 1
    } // public enum QueryEvaluateOrder

    internal DaliCommandSequence(DaliBaseProperty daliProperty, int transactionId, DaliCommandSequenceMergeIdentifier mergeIdentifier = null)
    {
        // Assigned before the timeout and observer fields exist. Because the backing field already
        // holds this value, the setter does nothing here.
        State = ProcessState.WaitingForProcessing;
        _observerList = new List<IDaliCommandSequenceObserver>();
        _processingTimeoutMicros = 0;
        Property = daliProperty;
        TransactionId = transactionId;
        QueryResults = new List<byte>();
        _commands = new List<DaliCommand>();
        _currentCommandIndex = -1;
        // Each sequence takes a fresh id from the factory at creation time.
        SequenceId = DaliCommandSequenceFactory.GetNewSequenceId();
        HasCollisions = false;
        MergeIdentifier = mergeIdentifier;
        EvaluateOrder = QueryEvaluateOrder.MsbIsAtHighestByteIndex; // standard for Dali-2
    } // constructor

    private bool _disposedValue;
    public void Dispose()
    {
        Dispose(true);
    } // Dispose

    protected virtual void Dispose(bool disposing)
    {
        // A second Dispose call does nothing.
        if (!_disposedValue)
        {
            if (disposing)
            {
                // Commands are disposed in reverse order of addition and null entries are skipped.
                // The list is then emptied, so later indexer access fails.
                for (int pos = (_commands.Count - 1); pos >= 0; pos--)
                {
                    _commands[pos]?.Dispose();
                }
                _commands.Clear();
            } // if (disposing)
            _disposedValue = true;
        } // if (!_disposedValue)
    } // Dispose(bool disposing)

    /// <summary>
    /// Indicator for the Sequence process state.
    /// </summary>
    public ProcessState State
    {
        get { return _state; }
        set
        {
            // Side effects run only on an actual change. Setting the same state again neither
            // re-arms the timeout nor notifies observers a second time.
            if (_state != value)
            {
                _state = value;
                switch (_state)
                {
                    case ProcessState.WaitingForProcessing:
                        _processingTimeoutMicros = 0;
                        break;
                    case ProcessState.Processing:
                        SetProcessingTimeoutBySequenceCommands();
                        break;
                    case ProcessState.Evaluated:
                    {
                        // Observers are called before the property is written, so during the
                        // callback the property still holds its previous value.
                        foreach (var observer in _observerList)
                        {
                            observer.OnCommandSequenceEvaluated(this);
                        } // foreach
                        if (null != Property)
                        {
                            // If the sequence is already evaluated it
                            // is ok to update the property
                            if (IsQuery)
                            {
                                // Sequences without query commands never touch the property value.
                                AssignQueryResultToPropertyValue();
                            } // if
                        } // if
                    }
                        break;
                } // switch
            } // if
        }// set
    } // State

    /// <summary>
    /// Command at the given index.
    /// </summary>
    public DaliCommand this[int index] => _commands[index];

    /// <summary>
    /// Number of Commands
    /// </summary>
    public int CommandsCount => _commands.Count;

    /// <summary>
    /// Number of QueryResults
    /// </summary>
    public int QueryResultsCount => QueryResults.Count;

    /// <summary>
    /// Queued command sequence that performs a DALI query.
    /// </summary>
    /// <remarks>
    /// Command sequence is a query if at least one command is a query command.
    /// </remarks>
    public bool IsQuery => (QueryResults.Count > 0);

    /// <summary>
    /// Accociated property.
    /// </summary>
    public DaliBaseProperty Property { get; }

    /// <summary>
    /// Query results received from the device, one entry per query command.
    /// </summary>
    public List<byte> QueryResults { get; }

    /// <summary>
    /// First query result item as binary result.
    /// Used with single byte query result.
    /// </summary>
    public byte QueryResultByte
    {
        get
        {
            if (QueryResults.Count > 0)
            {
                return QueryResults[0];
            } // if
            return 0;
        } // get
    } // QueryResultByte

    /// <summary>
    /// Up to the first four queury result items as 32 bit unsigned value.
    /// Used with multiple byte queries.
    /// </summary>
    public uint QueryResultUint
    {
        get
        {
            uint value = 0;
            int maxItems = 4;
            // Only the first four result bytes take part, so any further query results are ignored
            // here. An empty result list gives 0.
            int queryResultCount = maxItems < QueryResults.Count ? maxItems : QueryResults.Count;
            // Byte order decides which end of QueryResults is least significant. With results
            // {0x12, 0x34}, MsbIsAtHighestByteIndex gives 0x3412 and MsbIsAtLowestByteIndex gives
            // 0x1234.
            int indexChange = (EvaluateOrder == QueryEvaluateOrder.MsbIsAtHighestByteIndex) ? 1 : -1;
            // For MsbIsAtLowestByteIndex the walk starts at the last byte taken into account, not
            // at the end of the whole list.
            int index = (EvaluateOrder == QueryEvaluateOrder.MsbIsAtHighestByteIndex) ? 0 : queryResultCount - 1;
            int shift = 0;
            for (int count = 0; count < queryResultCount; count++)
            {
                var tmp = (uint)QueryResults[index];
                value |= (tmp << shift);
                index += indexChange;
                shift += 8;
            } // for (int count = 0; count < 4; count++)
            return value;
        } // get
    } // QueryResultUint

    /// <summary>
    /// Up to the first four queury result items as 32 bit signed value.
    /// Used with multiple byte queries.
    /// </summary>
    public int QueryResultInt
    {
        get
        {
            int value = 0;
            int maxItems = 4;
            int queryResultCount = maxItems < QueryResults.Count ? maxItems : QueryResults.Count;
            int indexChange = (EvaluateOrder == QueryEvaluateOrder.MsbIsAtHighestByteIndex) ? 1 : -1;
            int index = (EvaluateOrder == QueryEvaluateOrder.MsbIsAtHighestByteIndex) ? 0 : queryResultCount - 1; 
            int shift = 0;
            for (int count = 0; count < queryResultCount; count++)
            {
                var tmp = (int)QueryResults[index];
                // Only a fourth byte reaches bit 31, so a value can come out negative only when
                // four or more results exist. With {0x00, 0x00, 0x00, 0xFF} in the default order
                // the result is negative, and with fewer bytes it never is.
                value |= (tmp << shift);
                index += indexChange;
                shift += 8;
            } // for (int count = 0; count < 4; count++)
            return value;
        } // get
    } // QueryResultInt

    /// <summary>
    /// Up to the first eight queury result items as 64 bit unsigned value.
    /// Used with multiple byte queries.
    /// </summary>
    public ulong QueryResultULong
    {
        get
        {
            ulong value = 0;
            int maxItems = 8;
            int queryResultCount = maxItems < QueryResults.Count ? maxItems : QueryResults.Count;
            int indexChange = (EvaluateOrder == QueryEvaluateOrder.MsbIsAtHighestByteIndex) ? 1 : -1;
            // Same walk as QueryResultUint, but over up to eight bytes. With three results the
            // highest five bytes stay zero.
            int index = (EvaluateOrder == QueryEvaluateOrder.MsbIsAtHighestByteIndex) ? 0 : queryResultCount - 1;
            int shift = 0;
            for (int count = 0; count < queryResultCount; count++)
            {
                var tmp = (ulong)QueryResults[index];
                value |= (tmp << shift);
                index += indexChange;
                shift += 8;
            } // for (int count = 0; count < 8; count++)
            return value;
        } // get
    } // QueryResultULong

    /// <summary>
    /// Indicates if the device responded with an error.
    /// </summary>
    public bool HasErrors { get; set; }

    /// <summary>
    /// Indicates if the device didn't respond or the answer was disturbed.
    /// </summary>
    public bool HasCollisions { get; set; }

    /// <summary>
    /// Shall a yes response to the query return a affirmative answer?
    /// </summary>
    /// <returns>
    /// <c>True</c> - the device sent the yes-indicator.
    /// <c>False</c> - the device didn't respond with a yes.
    /// </returns>
    public bool IsQueryAnswerYes()
    {
        // Yes means 255 in the first result slot with no error. A collision alone does not prevent
        // a yes.
        return (!HasErrors && (QueryResultByte == 255));
    } // IsQueryAnswerYes

    
    /// <summary>
    /// Is the query answer to be treated as a no?
    /// </summary>
    /// <returns>
    /// <c>True</c> - the query ended with an error.
    /// <c>False</c> - the query ended without an error.
    /// </returns>
    public bool IsQueryAnswerNo()
    {
        // Only an error counts as no. A missing or 0 answer without error is neither yes nor no.
        return HasErrors;
    } // IsQueryAnswerNo

    /// <summary>
    /// ID of transaction document that was initiated this request.
    /// </summary>
    public int TransactionId { get; }

    /// <summary>
    /// Sets the processing timeout of this sequence based on its commands.
    /// </summary>
    public void SetProcessingTimeoutBySequenceCommands()
    {
        long timeoutMilliSeconds = 0;
        for (int counter = 0; counter < _commands.Count; counter++)
        {
            var command = _commands[counter];
            if (null != command)
            {
                // Each query gets 80 ms and every other command 40 ms. Two queries and one other
                // command give 200 ms.
                timeoutMilliSeconds += command.IsQuery ? 80 : 40;
            } // if
        } // for
        // A sequence with no non-null commands still gets a 40 ms window.
        if (0 >= timeoutMilliSeconds)
        {
            timeoutMilliSeconds = 40;
        } // if
        // The timeout is stored as an absolute point on the high-resolution counter, not as a
        // duration.
        _processingTimeoutMicros = TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, timeoutMilliSeconds);
    } // SetProcessingTimeoutBySequenceCommands

    /// <summary>
    /// Registers an observer the will be notified if the command sequence is evaluated.
    /// </summary>
    /// <param name="observer">
    /// Lister to be called when this command sequence is evaluated.
    /// </param>
    public void RegisterObserver(IDaliCommandSequenceObserver observer)
    {
        if (null == observer)
        {
            throw new ArgumentNullException(nameof(observer));
        }
        // Check to make sure this has not already been added
        foreach (var existObserver in _observerList)
        {
            // Observers are matched by reference, so registering the same instance twice leaves it
            // with a single notification.
            if (ReferenceEquals(existObserver, observer))
            {
                return;
            }
        } // foreach

        _observerList.Add(observer);
    } // RegisterObserver

    /// <summary>
    /// Unregister a Command Sequence Observer
    /// </summary>
    /// <param name="observer">
    /// Lister that was registered to be called when this command sequence is evaluated.
    /// </param>
    public void UnregisterObserver(IDaliCommandSequenceObserver observer)
    {
        // At most one entry is removed. A null or unknown observer is silently ignored.
        for (int i = _observerList.Count - 1; i >= 0; i--)
        {
            if (ReferenceEquals(_observerList[i], observer))
            {
                _observerList.RemoveAt(i);
                return;
            } // if
        } // for
    } // UnregisterObserver

    /// <summary>
    /// Remove all observers.
    /// </summary>
    public void UnregisterAllObserver()
    {
        _observerList.Clear();
    } // UnregisterAllObserver

    #region Sequence Content Handling
    /// <summary>
    /// Add DALI commands to the sequence.
    /// </summary>
    /// <param name="command">New DALI command to be performed.</param>
    public void Add(DaliCommand command)
    {
        if (null == command)
        {
            throw new ArgumentException("command is null");
        }
        if (command.IsQuery)
        {
            // Each query command reserves one result slot with the value 0. This slot is what
            // makes IsQuery true and bounds UpdateQueryResult. A query that never gets an answer
            // keeps 0.
            QueryResults.Add(0);
        } // if
        _commands.Add(command);
    } // Add

    /// <summary>
    /// Get next DALI command from the sequence.
    /// </summary>
    /// <returns>Next DALI command or null if no more commands exist in the sequence.</returns>
    public DaliCommand GetNextDaliCommand()
    {
        if (0 == _commands.Count)
        {
            return null;
        }
        // The index starts at -1, so the first call returns command 0. It keeps advancing past the
        // end, after which GetCurrentDaliCommand also returns null.
        _currentCommandIndex++;
        if (_currentCommandIndex >= _commands.Count)
        {
            return null;
        }
        return _commands[_currentCommandIndex];
    } // GetNextDaliCommand

    /// <summary>
    /// Get current DALI command from the sequence.
    /// </summary>
    /// <returns>Current DALI command or null if there is no current command.</returns>
    public DaliCommand GetCurrentDaliCommand()
    {
        if (0 == _commands.Count)
        {
            return null;
        }
        // Before the first GetNextDaliCommand call, or after the sequence is exhausted, there is
        // no current command.
        if ((_currentCommandIndex < 0) || 
            (_currentCommandIndex >= _commands.Count))
        {
            return null;
        }
        return _commands[_currentCommandIndex];
    } // GetCurrentDaliCommand

    /// <summary>
    /// Returns the index of the current command in the sequence.
    /// </summary>
    /// <returns></returns>
    public int GetCurrentDaliCommandIndex()
    {
        // This can be -1 before processing starts, or equal to or beyond CommandsCount after the
        // last command.
        return _currentCommandIndex;
    } // GetCurrentDaliCommandIndex

    protected virtual void AssignQueryResultToPropertyValue()
    {
        // The expire time is refreshed even when the property matches none of the typed branches
        // below and gets no new value.
        Property?.UpdateExpireTimeAfter();
        // Either an error or a collision marks the written value as an error. The result bytes are
        // still written alongside it.
        var valueState = (HasErrors || HasCollisions) ? 
            DaliBaseProperty.ValueState.Error : 
            DaliBaseProperty.ValueState.Evaluated;
        // Only the first matching property type is served, and each type takes the width-specific
        // result getter.
        if (Property is DaliByteProperty byteProperty)
        {
            byteProperty.SetValue(
                QueryResultByte,
                valueState,
                false,
                Guid.Empty
            );
        }
        else if (Property is DaliUIntProperty uintProperty)
        {
            uintProperty.SetValue(
                QueryResultUint,
                valueState,
                false,
                Guid.Empty
            );
        }
        else if (Property is DaliULongProperty ulongProperty)
        {
            ulongProperty.SetValue(
                QueryResultULong,
                valueState,
                false,
                Guid.Empty
            );
        }
        else if (Property is DaliIntProperty intProperty)
        {
            intProperty.SetValue(
                QueryResultInt,
                valueState,
                false,
                Guid.Empty
            );
        }
        // This only ever sets the collision flag. A later sequence without collisions does not
        // clear it here.
        if ((valueState == DaliBaseProperty.ValueState.Error) && HasCollisions && Property != null)
        {
            Property.CollisionOccurred = HasCollisions;
        }
    } // AssignQueryResultToPropertyValue

    /// <summary>
    /// Index is the position of the query among the query commands, not among all commands. It
    /// returns false only when no slot exists for it. A negative remap entry drops the value but
    /// still returns true.
    /// </summary>
    internal bool UpdateQueryResult(byte value, int index)
    {
        if (index >= QueryResults.Count)
        {
            return false;
        }
        if (index < QueryResultsRemap.Count)
        {
            int remapIndex = QueryResultsRemap[index];
            if (remapIndex >= 0)
            {
                // The remapped target must lie inside QueryResults, since slots are only created
                // by Add.
                QueryResults[remapIndex] = value;
            }
        }
        else
        {
            QueryResults[index] = value;
        }
        return true;
    } // UpdateQueryResult
    #endregion Sequence Content Handling

    public DaliCommandSequenceMergeIdentifier MergeIdentifier;
} // class DaliCommandSequence
