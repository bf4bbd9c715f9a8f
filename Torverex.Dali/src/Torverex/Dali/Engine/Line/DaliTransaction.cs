using System.Collections.Generic;
using Torverex.Dali.Engine.Commands;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Commands that the transmitter sends one after another without other frames in between, with
    /// the answer (or missing answer) of each query.
    /// </summary>
    internal class DaliTransaction
    {
        #region Enums

        public enum CommandResult
        {
            /// <summary>Not sent yet.</summary>
            Pending,

            /// <summary>Sent; the command expects no answer.</summary>
            Sent,

            /// <summary>A query got a valid answer.</summary>
            Answer,

            /// <summary>A query got no answer (for a YES/NO query: NO).</summary>
            NoAnswer,

            /// <summary>Several devices answered at once and the frames collided.</summary>
            Collision
        }

        #endregion

        #region Fields

        private readonly List<DaliCommand> _commands = new List<DaliCommand>();
        private readonly List<CommandResult> _results = new List<CommandResult>();
        private readonly List<byte> _answers = new List<byte>();

        #endregion

        #region Constructors

        public DaliTransaction(IDaliTransactionObserver observer, int transactionId, DaliDevice device)
        {
            Observer = observer;
            TransactionId = transactionId;
            Device = device;
            MaximumRetries = 2;
        }

        #endregion

        #region Properties

        public IDaliTransactionObserver Observer { get; }

        public int TransactionId { get; }

        /// <summary>
        /// The device this transaction is about, if any.
        /// </summary>
        public DaliDevice Device { get; }

        /// <summary>
        /// Device values to read back when the transaction is done.
        /// </summary>
        public DeviceStateUpdate StateUpdate { get; set; }

        /// <summary>
        /// How often a query that expects an answer is sent again after a timeout or a collision.
        /// </summary>
        public int MaximumRetries { get; set; }

        public IReadOnlyList<DaliCommand> Commands => _commands;

        public bool IsFinished { get; internal set; }

        /// <summary>
        /// True when a query that expects an answer got none, or a collision, after its retries.
        /// </summary>
        public bool HasError { get; internal set; }

        #endregion

        #region Public methods

        public void AddCommand(DaliCommand command)
        {
            if (command == null) return;

            _commands.Add(command);
            _results.Add(CommandResult.Pending);
            _answers.Add(0);
        }

        public CommandResult GetResult(int index)
        {
            return index >= 0 && index < _results.Count ? _results[index] : CommandResult.Pending;
        }

        /// <summary>
        /// Answer of the command at this index; false when it got none.
        /// </summary>
        public bool TryGetAnswer(int index, out byte answer)
        {
            answer = 0;
            if (GetResult(index) != CommandResult.Answer) return false;

            answer = _answers[index];
            return true;
        }

        /// <summary>
        /// True when the command at this index was answered at all (a collision counts: at least one
        /// device said YES).
        /// </summary>
        public bool IsAnswered(int index)
        {
            var result = GetResult(index);
            return result == CommandResult.Answer || result == CommandResult.Collision;
        }

        #endregion

        #region Internal methods

        internal void SetResult(int index, CommandResult result, byte answer)
        {
            _results[index] = result;
            _answers[index] = answer;
        }

        #endregion
    }
}
