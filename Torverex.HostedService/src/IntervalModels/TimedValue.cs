/*
 * Pairs an interval unit with a duration kept as whole milliseconds; setting Interval rounds, for
 * example 1.6 ms to 2 ms.
 */
using System;

namespace IntervalModels
{
internal struct TimedValue
{
	#region Fields
	private IntervalUnit unit;
	private uint interval;
	#endregion

	#region Public properties
	public IntervalUnit Unit
	{
		get => this.unit;
		set => this.unit = value;
	}

	public TimeSpan Interval
	{
		get => TimeSpan.FromMilliseconds(this.interval);
		set => this.interval = (uint)Math.Round(value.TotalMilliseconds);
	}
	#endregion
}
}
