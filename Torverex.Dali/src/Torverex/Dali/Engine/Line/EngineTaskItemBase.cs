using System;
using System.Collections.Generic;
using Torverex.Dali.Engine.Commands;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Base of the line engine's tasks (scanning, addressing, device check). A task is a sequence of
    /// transactions: <see cref="Run"/> is called by the engine thread and hands the next transaction
    /// to the transmitter as soon as the previous one is done.
    /// </summary>
    internal abstract class EngineTaskItemBase : IDaliTransactionObserver, IDisposable
    {
        #region Fields

        private IEnumerator<DaliTransaction> _steps;
        private DaliTransaction _currentTransaction;
        private bool _finished = true;

        #endregion

        #region Constructors

        protected EngineTaskItemBase(DaliLineEngine lineEngine)
        {
            LineEngine = lineEngine ?? throw new ArgumentNullException(nameof(lineEngine));
        }

        #endregion

        #region Properties

        public DaliLineEngine LineEngine { get; }

        /// <summary>
        /// True while the line is flashed continuously (broadcast identification); tasks leave the
        /// lamps alone then.
        /// </summary>
        public bool SendContinuoslyState { get; set; }

        protected TaskParameters Parameters { get; private set; }

        #endregion

        #region Public methods

        public void StartTask(TaskParameters startParams)
        {
            Parameters = startParams ?? new TaskParameters();
            _currentTransaction = null;
            _steps = CreateSteps(Parameters).GetEnumerator();
            _finished = false;
        }

        public bool IsTaskFinished()
        {
            return _finished;
        }

        /// <summary>
        /// Moves the task on by one transaction when the previous one is done.
        /// </summary>
        public void Run()
        {
            if (_finished || _steps == null) return;

            if (_currentTransaction != null && !_currentTransaction.IsFinished) return;

            if (!_steps.MoveNext())
            {
                _finished = true;
                _currentTransaction = null;
                OnFinished();
                return;
            }

            _currentTransaction = _steps.Current;
            if (_currentTransaction == null) return;

            LineEngine._transmitter.SendTransaction(_currentTransaction);
        }

        public virtual void Dispose()
        {
            _steps?.Dispose();
            _steps = null;
            _finished = true;
        }

        public virtual void OnTransactionFinished(DaliTransaction transaction)
        {
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The task's transactions; each one is sent after the previous one is finished, so its
        /// answers can be read right after the yield.
        /// </summary>
        protected abstract IEnumerable<DaliTransaction> CreateSteps(TaskParameters parameters);

        protected virtual void OnFinished()
        {
        }

        protected DaliTransaction CreateTransaction(params DaliCommand[] commands)
        {
            var transaction = new DaliTransaction(this, LineEngine.NextSequenceTransactionId, null);
            foreach (var command in commands)
            {
                transaction.AddCommand(command);
            }

            return transaction;
        }

        protected T GetParameter<T>(string name, T defaultValue)
        {
            if (Parameters != null && Parameters.TryGetValue(name, out object value) && value is T typed)
                return typed;

            return defaultValue;
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Start parameters of a task, by name.
        /// </summary>
        internal class TaskParameters : Dictionary<string, object>
        {
            public TaskParameters()
            {
            }

            /// <summary>
            /// Copies the entries; a null source gives an empty set.
            /// </summary>
            public TaskParameters(Dictionary<string, object> startParams)
            {
                if (startParams == null) return;

                foreach (var pair in startParams)
                {
                    Add(pair.Key, pair.Value);
                }
            }
        }

        #endregion
    }
}
