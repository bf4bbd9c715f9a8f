/*
 * Time-based blocking condition that stores a deadline on the HighResolutionCounter microsecond
 * scale, where 0 means no deadline. OnInitializeBeforeEnterState arms the initial block if one is
 * configured and sets IsInitialized. OnFinalizeAfterExitState clears both the flag and the
 * deadline.
 */
using System;
using Torverex.Base.Utils;

namespace Torverex.Dali.FiniteStateMachine
{
    abstract class GenericCondition
    {
        protected GenericCondition(string name, long initialBlockingTimeInMs)
        {
            Name = name;
            IsInitialized = false;
            InitialBlockingTimeInMs = initialBlockingTimeInMs;
        }

        public bool IsInitialized { get; protected set; }
        public long BlockingUntilMicros { get; set; }
        public long InitialBlockingTimeInMs { get; set; }
        public string Name { get; }

        public void BlockNextMs(long timeInMs)
        {
            try
            {
                // Milliseconds become microseconds: at counter 1,000,000, a call with 500 sets the
                // deadline to 1,500,000.
                BlockingUntilMicros = HighResolutionCounter.Microseconds + timeInMs * 1000L;
            }
            catch (ArgumentOutOfRangeException)
            {
                // Falling back to 0 leaves the condition non-blocking.
                BlockingUntilMicros = 0;
            }
        }

        public virtual bool IsBlocking()
        {
            if (BlockingUntilMicros == 0) { return false; }
            return !IsTimeout();
        }

        public bool IsTimeout()
        {
            // At the exact deadline this is still false, so IsBlocking stays true until the
            // counter passes it.
            return BlockingUntilMicros != 0 && BlockingUntilMicros < HighResolutionCounter.Microseconds;
        }

        public virtual void OnInitializeBeforeEnterState()
        {
            // Only a positive initial time blocks; 0 or a negative value leaves any existing
            // deadline as it is.
            if (InitialBlockingTimeInMs > 0)
            {
                BlockNextMs(InitialBlockingTimeInMs);
            }

            IsInitialized = true;
        }

        public virtual void OnFinalizeAfterExitState()
        {
            IsInitialized = false;
            BlockingUntilMicros = 0;
        }
    }
}
