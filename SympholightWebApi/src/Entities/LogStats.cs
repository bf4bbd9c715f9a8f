/*
 * Holds log entry counts, in total and per severity level, along with a MaxEntries value and the
 * times of the first and last entries.
 */
using System;

namespace SympholightWebApi.Entities
{
	public class LogStats
	{
		public LogStats()
		{

		}

		public int MaxEntries { get; set; }
		public int TotalEntries { get; set; }
		public int FatalEntries { get; set; }
		public int ErrorEntries { get; set; }
		public int WarningsEntries { get; set; }
		public int InfoEntries { get; set; }
		public int DebugEntries { get; set; }

		public DateTime FirstEntry { get; set; }

		public DateTime LastEntry { get; set; }
	}
}
