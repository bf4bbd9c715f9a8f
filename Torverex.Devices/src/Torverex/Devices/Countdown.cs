/*
 * Counts ticks up to a fixed limit: Tick adds one until Elapsed reaches the limit, Reset returns
 * to zero, and both lock the instance.
 */
namespace Torverex.Devices;

internal sealed class Countdown
{
  private readonly int _limit;
  private int _elapsed;

  public Countdown(int limit = 1)
  {
    this._limit = limit;
    this.Elapsed = 0;
  }

  public int Elapsed
  {
    get => this._elapsed;
    private set => this._elapsed = value;
  }

  public int Remaining => this._limit - this.Elapsed;

  public bool IsExpired => this._limit <= this.Elapsed;

  public void Reset()
  {
    lock (this)
      this.Elapsed = 0;
  }

  public void Tick()
  {
    lock (this)
    {
      // With a limit of zero or less this returns at once, so Elapsed stays 0.
      if (this.IsExpired)
        return;
      this.Elapsed = this.Elapsed + 1;
    }
  }
}
