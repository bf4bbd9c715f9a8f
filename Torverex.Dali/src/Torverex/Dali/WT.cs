using System;
using Torverex.Base.Utils;

namespace Torverex.Dali
{
  /// <summary>
  /// A State condition can be used to add additional conditions to a state.
  /// A state condition is considered as not valid when a target value or
  /// property is not valid, and as valid again when the value/property
  /// is valid during a specified blocking time.
  /// </summary>
  internal abstract class WT
  {
    /// <summary>
    /// Set by D() and cleared by M(); OH.P uses it so a condition is initialized only once per tick
    /// cycle.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Zero means no blocking is active; any other value is an absolute time on the high resolution
    /// counter.
    /// </summary>
    private long blockingUntilMicros;
    private long initialBlockingTimeInMs;
    private readonly string name;

    /// <summary>
    /// Creates the specified State condition class.
    /// </summary>
    /// <param name="name">Name of the state condition.</param>
    /// <param name="initialBlockingTimeInMs">Initial blocking time in milliseconds.</param>
    protected WT(string name, long initialBlockingTimeInMs)
    {
      this.name = name;
      this.IsInitialized = false;
      this.InitialBlockingTimeInMs = initialBlockingTimeInMs;
    }

    /// <summary>
    /// Gets contained state condition initialized flag.
    /// </summary>
    public bool IsInitialized
    {
      get
      {
        return this.isInitialized;
      }
      protected set
      {
        this.isInitialized = value;
      }
    }

    /// <summary>
    /// Time in microseconds until which the state condition is blocking.
    /// </summary>
    public long BlockingUntilMicros
    {
      get
      {
        return this.blockingUntilMicros;
      }
      set
      {
        this.blockingUntilMicros = value;
      }
    }

    /// <summary>
    /// Time in ms for initial blocking.
    /// </summary>
    public long InitialBlockingTimeInMs
    {
      get
      {
        return this.initialBlockingTimeInMs;
      }
      set
      {
        this.initialBlockingTimeInMs = value;
      }
    }

    /// <summary>
    /// Gets the state condition name.
    /// </summary>
    public string Name
    {
      get
      {
        return this.name;
      }
    }

    /// <summary>
    /// Blocks the state condition for the specified value.
    /// </summary>
    /// <param name="timeOutInMs">Blocking time in milliseconds.</param>
    public void L(long timeOutInMs)
    {
      try
      {
        // Example: a 250 ms timeout at counter 1000000 gives 1250000 microseconds.
        this.BlockingUntilMicros = HighResolutionCounter.Microseconds + (timeOutInMs * 1000L);
      }
      catch (ArgumentOutOfRangeException)
      {
        // If the timeout cannot be applied, blocking is turned off instead of failing the state
        // machine tick.
        this.BlockingUntilMicros = 0L;
      }
    }

    /// <summary>
    /// State condition is not valid, when the contained devices property or datatype is not valid
    /// or when the initial blocking time is not over yet.
    /// </summary>
    /// <returns><c>true</c>, when not valid; otherwise, <c>false</c>.</returns>
    public virtual bool K()
    {
      // With no deadline set, the condition never blocks.
      if (this.BlockingUntilMicros == 0L)
      {
        return false;
      }
      // Blocks only while the deadline lies in the future.
      return !this.L();
    }

    /// <summary>
    /// Gets whether the blocking time is over.
    /// </summary>
    public bool L()
    {
      // Returns false when no deadline is set, so "not blocked" and "time over" stay separate
      // answers.
      return (this.BlockingUntilMicros != 0L) && (this.BlockingUntilMicros < HighResolutionCounter.Microseconds);
    }

    /// <summary>
    /// Initializes state condition for blocking.
    /// </summary>
    public virtual void D()
    {
      // Zero or negative initial time leaves the condition without a deadline, so K() reports it
      // as not blocking.
      if (this.InitialBlockingTimeInMs > 0L)
      {
        this.L(this.InitialBlockingTimeInMs);
      }

      this.IsInitialized = true;
    }

    /// <summary>
    /// Resets the state condition.
    /// The possible blocking time is set back to 0, such a reset
    /// is usually executed in the action() method.
    /// </summary>
    public virtual void M()
    {
      // Clearing the flag makes the next tick call D() again and restart the initial blocking
      // time.
      this.IsInitialized = false;
      this.BlockingUntilMicros = 0L;
    }
  }
}
