/*
 * Computes when a configured sun event next occurs, shifted by an offset in minutes, for the
 * workflow blocks that derive from this base. The event can be noon, sunrise, sunset, or morning
 * or evening twilight of a chosen kind. Three SunriseCalculator instances cover yesterday, today
 * and tomorrow. UpdateConfiguration loads the location, event, twilight and offset from the block
 * properties, and UpdateAstronomicTimespan moves the calculators to the current dates and picks
 * the first upcoming occurrence. The result text goes to BlockInformation, and a changed next
 * event time is passed to OnNextEventDateTimeChanged for subclasses.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine {
	using System;
	using Torverex.Contracts.Internal.Astronomy;
	using SympholightCore.AppConfiguration;
	using SympholightCore.Workflow.Blocks.Misc.Model;
	using SympholightCore.Workflow.Engine;
	using SympholightCore.Workflow.Model;

	internal abstract class AstronomicRuntimeBlock : RuntimeBlock {
		private readonly SunriseCalculator _sunriseCalculatorYesterday;
		private readonly SunriseCalculator _sunriseCalculatorToday;
		private readonly SunriseCalculator _sunriseCalculatorTomorrow;
		private readonly DateTimeProvider _dateTimeProvider;

		/// <summary>
		/// Holds the last value set through NextEventDateTime. It starts at DateTime.MinValue, so
		/// the first event time computed always counts as a change.
		/// </summary>
		private DateTime _nextEventDateTime = DateTime.MinValue;
		private AstronomicEvent _astronomicEvent;
		private Twilight _twilight;
		/// <summary>
		/// Offset in hours that UpdateConfiguration derives from _timeOffset, which is in minutes.
		/// It is added to each raw time of day before decoding.
		/// </summary>
		private double _timeOffsetHours;
		private long _timeOffset;
		private bool _destroyed;
		/// <summary>
		/// Keeps UpdateAstronomicTimespan from computing anything before OnInitialized has read the
		/// configuration.
		/// </summary>
		private bool _isInitialized;

		protected AstronomicRuntimeBlock(
			RuntimeWorkflowModel owner,
			INotifyInitialized notifyInitialized,
			IBlockType type,
			Guid blockId,
			object designTimeBlockIdentifier,
			WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance,
			DateTimeProvider dateTimeProvider)
			: base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, null) {
			// Initial location for the three calculators. UpdateConfiguration replaces it with the
			// location from the block properties during OnInitialized.
			var defaultLocation = new Location("Bleiwäsche", "Sauerland", 51, 28, LatitudeSign.North, 8, 42, LongitudeSign.West, "W. Europe Standard Time", "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", "W. Europe Daylight Time");
			// The calculators start on yesterday, today and tomorrow relative to the time at
			// construction. UpdateAstronomicTimespan moves them to the current dates on every
			// call, so they stay correct after midnight.
			this._sunriseCalculatorYesterday = new SunriseCalculator(defaultLocation, dateTimeProvider.Now.AddDays(-1).Date, 0, dateTimeProvider);
			this._sunriseCalculatorToday = new SunriseCalculator(defaultLocation, dateTimeProvider.Now.Date, 0, dateTimeProvider);
			this._sunriseCalculatorTomorrow = new SunriseCalculator(defaultLocation, dateTimeProvider.Now.AddDays(1).Date, 0, dateTimeProvider);
			this._dateTimeProvider = dateTimeProvider;
			this._isInitialized = false;
		}

		private DateTime NextEventDateTime {
			get { return this._sunriseCalculatorTomorrow.Date; }
			// Only a real change is stored and reported, so recomputing the same event time on
			// every timer tick does not call OnNextEventDateTimeChanged again.
			set {
				if (this._nextEventDateTime != value) {
					this._nextEventDateTime = value;
					this.OnNextEventDateTimeChanged(this._nextEventDateTime);
				}
			}
		}

		protected override void OnInitialized() {
			// The configuration must be loaded before the flag is set, because
			// UpdateAstronomicTimespan reads the event, twilight, offset and location that
			// UpdateConfiguration stores.
			this.UpdateConfiguration();

			this._isInitialized = true;
			this.UpdateAstronomicTimespan();
		}

		protected override void OnPropertyChanged(RuntimeBlockProperty property) {
			if (this._destroyed)
				return;

			// Only properties that change the computed time or its location cause a recalculation.
			if (property.Descriptor == AstronomicBlock.PropertyAstronomicEvent
				|| property.Descriptor == AstronomicBlock.PropertyLatestStartOffset
				|| property.Descriptor == AstronomicBlock.PropertyLocationLatitudeDegrees
				|| property.Descriptor == AstronomicBlock.PropertyLocationLatitudeMinutes
				|| property.Descriptor == AstronomicBlock.PropertyLocationLatitudeSign
				|| property.Descriptor == AstronomicBlock.PropertyLocationLongitudeDegrees
				|| property.Descriptor == AstronomicBlock.PropertyLocationLongitudeMinutes
				|| property.Descriptor == AstronomicBlock.PropertyLocationLongitudeSign
				|| property.Descriptor == AstronomicBlock.PropertyTimeOffset
				|| property.Descriptor == AstronomicBlock.PropertyTimeZoneStandardName
				|| property.Descriptor == AstronomicBlock.PropertyTimeZoneDisplayName
				|| property.Descriptor == AstronomicBlock.PropertyTimeZoneDaylightName
				|| property.Descriptor == AstronomicBlock.PropertyTwilight) {

				this.UpdateConfiguration();
				this.UpdateAstronomicTimespan();
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			this._destroyed = true;
		}

		/// <summary>
		/// Returns true when the configured event, after the offset, falls on the current hour and
		/// minute. It also updates BlockInformation and NextEventDateTime. The three days are
		/// checked in order, and each later day sets the text and next time only if no earlier day
		/// did, so the first upcoming occurrence wins.
		/// </summary>
		protected bool UpdateAstronomicTimespan() {
			if (!this._isInitialized)
				return false;

			var result = false;
			var now = this._dateTimeProvider.Now;
			var currentDate = now.Date;

			this._sunriseCalculatorYesterday.Date = currentDate.AddDays(-1);
			this._sunriseCalculatorToday.Date = currentDate;
			this._sunriseCalculatorTomorrow.Date = currentDate.AddDays(1);

			var timeOfDayYesterday = this.GetAstronomicTimeOfDay(this._sunriseCalculatorYesterday);
			var timeOfDayToday = this.GetAstronomicTimeOfDay(this._sunriseCalculatorToday);
			var timeOfDayTomorrow = this.GetAstronomicTimeOfDay(this._sunriseCalculatorTomorrow);

			string info = null;

			int hoursYesterday;
			int minutesYesterday;
			bool latestYesterday;
			bool usedRefLimitYesterday;
			// Yesterday's time only matters when DecodeTime sets usedRefLimit, which this code
			// treats as the time landing on the following day. It matches now when hour and minute
			// are equal, and it is reported as upcoming while that time is still later today.
			if (timeOfDayYesterday.HasValue && SunriseCalculator.DecodeTime(timeOfDayYesterday.Value + this._timeOffsetHours, out hoursYesterday, out minutesYesterday, out latestYesterday, out usedRefLimitYesterday)) {
				if (usedRefLimitYesterday && now.Hour == hoursYesterday && now.Minute == minutesYesterday) {
					result = true;
				}
				if (usedRefLimitYesterday && (hoursYesterday > now.Hour
					|| (hoursYesterday == now.Hour && minutesYesterday > now.Minute))) {
					// For example, a _timeOffset of 30 gives " (+30m)", -15 gives " (-15m)" and 0
					// gives no text.
					var offsetText = this._timeOffset > 0 ? $" (+{this._timeOffset}m)" : this._timeOffset < 0 ? $" ({this._timeOffset}m)" : string.Empty;
					info = $"{this._astronomicEvent}{offsetText} today {hoursYesterday:00}:{minutesYesterday:00}";
					// One day after yesterday's date, plus the decoded time, is today at that
					// time.
					this.NextEventDateTime = this.CalcDateTime(this._sunriseCalculatorYesterday.Date, 1, hoursYesterday, minutesYesterday);
				}
			}

			int hoursToday;
			int minutesToday;
			bool latestToday;
			bool usedRefLimitToday;
			// Today's time counts as the current minute only when neither flag is set. With
			// usedRefLimit it is placed on tomorrow's date, and with latestToday it is skipped
			// here. For example, if now is 06:10 and the time decodes to 06:42 with no flags, info
			// becomes "Sunrise today 06:42" and NextEventDateTime is today plus 6 h 42 min.
			if (timeOfDayToday.HasValue && SunriseCalculator.DecodeTime(timeOfDayToday.Value + this._timeOffsetHours, out hoursToday, out minutesToday, out latestToday, out usedRefLimitToday)) {
				if (!latestToday && !usedRefLimitToday && now.Hour == hoursToday && now.Minute == minutesToday) {
					result = true;
				}
				if (info == null && !latestToday && (usedRefLimitToday || hoursToday > now.Hour || (hoursToday == now.Hour && minutesToday > now.Minute))) {
					var offsetText = this._timeOffset > 0 ? $" (+{this._timeOffset}m)" : this._timeOffset < 0 ? $" ({this._timeOffset}m)" : string.Empty;
					info = usedRefLimitToday ? $"{this._astronomicEvent}{offsetText} tomorrow {hoursToday:00}:{minutesToday:00}" : $"{this._astronomicEvent}{offsetText} today {hoursToday:00}:{minutesToday:00}";
					this.NextEventDateTime = this.CalcDateTime(this._sunriseCalculatorToday.Date, usedRefLimitToday ? 1 : 0, hoursToday, minutesToday);
				}
			}

			int hoursTomorrow;
			int minutesTomorrow;
			bool latestTomorrow;
			bool usedRefLimitTomorrow;
			// With latestTomorrow set, tomorrow's time is placed one day before tomorrow's date,
			// which is today, and this is the only tomorrow case that can match the current
			// minute. Without that flag the time goes on tomorrow, or on the day after with
			// usedRefLimit. For example, if now is 07:00 and today's 06:42 has passed, a plain
			// 06:40 from tomorrow gives "tomorrow 06:40".
			if (timeOfDayTomorrow.HasValue && SunriseCalculator.DecodeTime(timeOfDayTomorrow.Value + this._timeOffsetHours, out hoursTomorrow, out minutesTomorrow, out latestTomorrow, out usedRefLimitTomorrow)) {
				if (latestTomorrow && now.Hour == hoursTomorrow && now.Minute == minutesTomorrow) {
					result = true;
				}
				if (info == null) {
					if (!latestTomorrow || hoursTomorrow > now.Hour || (hoursTomorrow == now.Hour && minutesTomorrow > now.Minute)) {
						var offsetText = this._timeOffset > 0 ? $" (+{this._timeOffset}m)" : this._timeOffset < 0 ? $" ({this._timeOffset}m)" : string.Empty;
						if (latestTomorrow) {
							info = $"{this._astronomicEvent}{offsetText} today {hoursTomorrow:00}:{minutesTomorrow:00}";
							this.NextEventDateTime = this.CalcDateTime(this._sunriseCalculatorTomorrow.Date, -1, hoursTomorrow, minutesTomorrow);
						} else if (usedRefLimitTomorrow) {
							info = $"{this._astronomicEvent}{offsetText} in 2 days {hoursTomorrow:00}:{minutesTomorrow:00}";
							this.NextEventDateTime = this.CalcDateTime(this._sunriseCalculatorTomorrow.Date, 1, hoursTomorrow, minutesTomorrow);
						} else {
							info = $"{this._astronomicEvent}{offsetText} tomorrow {hoursTomorrow:00}:{minutesTomorrow:00}";
							this.NextEventDateTime = this.CalcDateTime(this._sunriseCalculatorTomorrow.Date, 0, hoursTomorrow, minutesTomorrow);
						}
					}
				}
			}

			// When no day gives an upcoming time, the text reads, for example, "No Sunset", and
			// NextEventDateTime keeps its previous value.
			this.BlockInformation = info ?? $"No {this._astronomicEvent}";

			return result;
		}

		protected virtual void OnNextEventDateTimeChanged(DateTime nextEventDateTime) {
		}

		/// <summary>
		/// Maps the configured event and twilight kind to the calculator's time of day in hours. It
		/// returns null when the matching Has...Limit flag is false, or when the event or twilight
		/// value matches no case, and the caller then skips that day.
		/// </summary>
		private double? GetAstronomicTimeOfDay(SunriseCalculator sunriseCalculator) {
			switch (this._astronomicEvent) {
				case AstronomicEvent.Noon:
					return sunriseCalculator.NoonTime;
				case AstronomicEvent.TwilightAm:
					switch (this._twilight) {
						case Twilight.Nautic:
							return sunriseCalculator.HasNauticalTwilightLimit ? sunriseCalculator.NauticalTwilightBegin : null;
						case Twilight.Civil:
							return sunriseCalculator.HasCivilTwilightLimit ? sunriseCalculator.CivilTwilightBegin : null;
						case Twilight.Astronomic:
							return sunriseCalculator.HasAstronomicalTwilightLimit ? sunriseCalculator.AstronomicalTwilightBegin : null;
					}
					break;
				case AstronomicEvent.TwilightPm:
					switch (this._twilight) {
						case Twilight.Nautic:
							return sunriseCalculator.HasNauticalTwilightLimit ? sunriseCalculator.NauticalTwilightEnd : null;
						case Twilight.Civil:
							return sunriseCalculator.HasCivilTwilightLimit ? sunriseCalculator.CivilTwilightEnd : null;
						case Twilight.Astronomic:
							return sunriseCalculator.HasAstronomicalTwilightLimit ? sunriseCalculator.AstronomicalTwilightEnd : null;
					}
					break;
				case AstronomicEvent.Sunrise:
					return sunriseCalculator.HasSunLimit ? sunriseCalculator.Sunrise : null;
				case AstronomicEvent.Sunset:
					return sunriseCalculator.HasSunLimit ? sunriseCalculator.Sunset : null;
			}

			return null;
		}

		/// <summary>
		/// For example, a base of today 00:00 with days 1, hours 6 and minutes 42 gives tomorrow
		/// 06:42.
		/// </summary>
		private DateTime CalcDateTime(DateTime baseDateTime, int days, int hours, int minutes) {
			var span = new TimeSpan(days, hours, minutes, 0);
			return baseDateTime.Add(span);
		}

		private void UpdateConfiguration() {
			var location = new Location(
				this.GetPropertyValue<string, string>(AstronomicBlock.PropertyLocationName),
				this.GetPropertyValue<string, string>(AstronomicBlock.PropertyLocationCountry),
				(uint)this.GetPropertyValue<long, long>(AstronomicBlock.PropertyLocationLatitudeDegrees),
				(uint)this.GetPropertyValue<long, long>(AstronomicBlock.PropertyLocationLatitudeMinutes),
				this.GetPropertyValue<LatitudeSign, LatitudeSign>(AstronomicBlock.PropertyLocationLatitudeSign),
				(uint)this.GetPropertyValue<long, long>(AstronomicBlock.PropertyLocationLongitudeDegrees),
				(uint)this.GetPropertyValue<long, long>(AstronomicBlock.PropertyLocationLongitudeMinutes),
				this.GetPropertyValue<LongitudeSign, LongitudeSign>(AstronomicBlock.PropertyLocationLongitudeSign),
				this.GetPropertyValue<string, string>(AstronomicBlock.PropertyTimeZoneStandardName),
				this.GetPropertyValue<string, string>(AstronomicBlock.PropertyTimeZoneDisplayName),
				this.GetPropertyValue<string, string>(AstronomicBlock.PropertyTimeZoneDaylightName)
				);
			// All three calculators share one Location instance built from the current property
			// values.
			this._sunriseCalculatorYesterday.CurrentLocation = location;
			this._sunriseCalculatorToday.CurrentLocation = location;
			this._sunriseCalculatorTomorrow.CurrentLocation = location;

			this._astronomicEvent = this.GetPropertyValue<AstronomicEvent, AstronomicEvent>(AstronomicBlock.PropertyAstronomicEvent);
			this._twilight = this.GetPropertyValue<Twilight, Twilight>(AstronomicBlock.PropertyTwilight);
			this._timeOffset = this.GetPropertyValue<long, long>(AstronomicBlock.PropertyTimeOffset);
			// Converts minutes to hours: an offset of 90 becomes 1.5.
			this._timeOffsetHours = this._timeOffset / 60d;
		}
	}
}
