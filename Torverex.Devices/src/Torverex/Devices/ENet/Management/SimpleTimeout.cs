namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Counts calls instead of time: every <see cref="Decrement"/> is one elapsed step, and the
    /// timeout has expired once <see cref="TimeOut"/> steps have elapsed since the last
    /// <see cref="Reset"/>. Not thread safe; callers lock where several threads use it.
    /// </summary>
    internal sealed class SimpleTimeout
    {
        private readonly int _timeOut;
        private int _elapsed;

        public SimpleTimeout(int timeOut)
        {
            _timeOut = timeOut;
        }

        /// <summary>
        /// Number of steps after which the timeout expires.
        /// </summary>
        public int TimeOut
        {
            get { return _timeOut; }
        }

        /// <summary>
        /// Steps elapsed since the last reset.
        /// </summary>
        public int Elapsed
        {
            get { return _elapsed; }
        }

        public bool IsExpired
        {
            get { return _elapsed >= _timeOut; }
        }

        public void Reset()
        {
            _elapsed = 0;
        }

        public void Decrement()
        {
            _elapsed++;
        }
    }
}
