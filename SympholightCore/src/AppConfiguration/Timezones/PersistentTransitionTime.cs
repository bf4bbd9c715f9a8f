/*
 * XML shape of a daylight transition time, with every field an attribute; DayOfWeek is written by
 * its enum name.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.AppConfiguration.Timezones
{
	[System.Serializable]
	public sealed class PersistentTransitionTime
	{
		[XmlAttribute]
		public int Day;
		[XmlAttribute]
		public DayOfWeek DayOfWeek;
		[XmlAttribute]
		public bool IsFixedDateRule;
		[XmlAttribute]
		public int Month;
		[XmlAttribute]
		public string TimeOfDay;
		[XmlAttribute]
		public int Week;
	}
}
