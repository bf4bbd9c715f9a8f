/*
 * Counts laps up to a maximum and then stops. With maxLaps 2, three Count calls leave Elapsed at 2
 * and Remaining at 0. Count and Reset lock the instance; the read properties take no lock.
 */
namespace Torverex.Devices.ENet.Management
{
	internal class LapCounter
	{
		private readonly int _maxLaps;
		public LapCounter(int maxLaps = 1)
		{
			_maxLaps = maxLaps;
			Elapsed = 0;
		}
		public int Elapsed { get; private set; }
		public int Remaining => _maxLaps - Elapsed;
		public bool Finished => _maxLaps <= Elapsed;
		public void Reset()
		{
			lock (this)
				Elapsed = 0;
		}
		public void Count()
		{
			lock (this)
			{
				if (!Finished)
					Elapsed++;
			}
		}
	}
}
