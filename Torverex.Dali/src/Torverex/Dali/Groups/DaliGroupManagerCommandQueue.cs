/*
 * Bounded FIFO of group manager commands guarded by one lock. Enqueue waits for the lock, drops
 * the oldest entries, and replaces a pending direct-arc-level command for the same group instead
 * of appending another. TryDequeue never waits and reports nothing while the lock is held
 * elsewhere.
 */
using System.Collections.Generic;

namespace Torverex.Dali.Groups
{
    internal class DaliGroupManagerCommandQueue
    {
        readonly List<DaliGroupManagerCommand> _commandList = new List<DaliGroupManagerCommand>();
        readonly object _sync = new object();

        public DaliGroupManagerCommandQueue(int size)
        {
            Size = size;
        }

        public int Size { get; set; }
        public bool IsEmpty { get; private set; }

        public void Enqueue(DaliGroupManagerCommand newCommand)
        {
            if (newCommand == null) { return; }

            lock (_sync)
            {
                // Oldest entries are dropped until at most Size remain, then the new command is
                // substituted or appended; with Size 2 and three entries, one is removed and the
                // append makes three again.
                while (_commandList.Count > Size)
                {
                    _commandList.RemoveAt(0);
                }

                for (var i = 0; i < _commandList.Count; i++)
                {
                    var currentCommand = _commandList[i];
                    // A replacement keeps the old command's position, and IsEmpty is untouched
                    // because the count does not change.
                    if (!DoSubstituteThisCommand(newCommand, currentCommand)) { continue; }
                    _commandList[i] = newCommand;
                    return;
                }

                _commandList.Add(newCommand);
                IsEmpty = false;
            }
        }

        public bool TryDequeue(out DaliGroupManagerCommand command)
        {
            command = null;

            // TryEnter does not wait: while Enqueue holds the lock, this returns false even if
            // commands are queued.
            if (System.Threading.Monitor.TryEnter(_sync))
            {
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
                    System.Threading.Monitor.Exit(_sync);
                }

                return command != null;
            }

            return false;
        }

        static bool DoSubstituteThisCommand(DaliGroupManagerCommand newCommand, DaliGroupManagerCommand currentCommand)
        {
            // Only DaliDirectArcLevelGroupCommand instances collapse; every other command type is
            // always appended.
            if (newCommand.GetType() != typeof(DaliDirectArcLevelGroupCommand)) { return false; }
            if (newCommand.GetType() != currentCommand.GetType()) { return false; }
            return newCommand.GroupId == currentCommand.GroupId;
        }
    }
}
