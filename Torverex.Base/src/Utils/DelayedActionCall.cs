using System;
using System.Threading;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Runs an action once after a delay; every further call within the delay starts the delay
    /// again, so a burst of calls ends in one run of the last action given.
    /// </summary>
    public sealed class DelayedActionCall : IDisposable
    {
        #region Fields

        private readonly object _sync = new object();
        private readonly Timer _timer;
        private Action _action;

        #endregion

        #region Constructors

        public DelayedActionCall()
        {
            _timer = new Timer(OnElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Schedules <paramref name="action"/> to run <paramref name="delayMilliseconds"/> from now,
        /// replacing an action that is still waiting.
        /// </summary>
        public void Execute(int delayMilliseconds, Action action)
        {
            lock (_sync)
            {
                _action = action;
                _timer.Change(delayMilliseconds, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _action = null;
                _timer.Dispose();
            }
        }

        private void OnElapsed(object state)
        {
            Action action;
            lock (_sync)
            {
                action = _action;
                _action = null;
            }
            action?.Invoke();
        }

        #endregion
    }
}
