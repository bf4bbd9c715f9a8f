/*
 * Counts ticks up to a fixed limit and then stops; for example, with limit 3 and two ticks,
 * Remaining is 1. Reset and Tick lock the instance, while reads do not lock.
 */
namespace A
{
	internal sealed class TickCounter
	{
		private readonly int _limit;

		private int _elapsed;

		public int Elapsed
		{
			get
			{
				return _elapsed;
			}
			private set
			{
				_elapsed = value;
			}
		}

		public int Remaining => _limit - Elapsed;

		public bool IsExpired => _limit <= Elapsed;

		public TickCounter(int limit = 1)
		{
			_limit = limit;
			Elapsed = 0;
		}

		public void Reset()
		{
			lock (this)
			{
				Elapsed = 0;
			}
		}

		public void Tick()
		{
			lock (this)
			{
				if (!IsExpired)
				{
					Elapsed++;
				}
			}
		}
	}
}
